/*
 * A project run as background work, returning a success flag and reporting its overall progress.
 */
using System;
using System.ComponentModel;

namespace MovieShrinkBurn.Interfaces
{
  public interface IProgressProject
  {
    Boolean Run(DoWorkEventArgs e);

    double CompleteProgress { get; }

  }
}
