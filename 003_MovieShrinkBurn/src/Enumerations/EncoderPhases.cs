/*
 * Names the phases of the encode-and-burn job, with None as the zero default.
 */
using System.Text;

namespace MovieShrinkBurn.Enumerations
{
    public class EncoderPhases
    {
        public enum EncoderPhase
        {
            None		= 0,

            Encoding	= 1,
            Burning		= 2,
            Erase		= 3,
            Waiting		= 4,
            Uploading	= 5
        };
    }
}
