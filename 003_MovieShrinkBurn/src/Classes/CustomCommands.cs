/*
 * Declares three static routed UI commands that views can bind to and handle. Each one uses the
 * same string for its display text and its name, and registers this class as its owner type.
 */
using System.Windows.Input;

namespace MovieShrinkBurn.Classes 
{
    public static class CustomCommands
    {
        /// <summary>
        /// Being static readonly, each command is one shared instance, so every binding and handler
        /// refers to the same object.
        /// </summary>
        public static readonly RoutedUICommand ContentPage_DeleteItemClicked = new RoutedUICommand(
																				"ContentPage_DeleteItemClicked", 
																				"ContentPage_DeleteItemClicked", 
																				typeof(CustomCommands));

        public static readonly RoutedUICommand ContentPage_PlayMovieClicked = new RoutedUICommand(
																				"ContentPage_PlayMovieClicked", 
																				"ContentPage_PlayMovieClicked", 
																				typeof(CustomCommands));

        public static readonly RoutedUICommand DriveSelectionPage_OpenTrayClicked = new RoutedUICommand(
																				"DriveSelectionPage_OpenTrayClicked", 
																				"DriveSelectionPage_OpenTrayClicked", 
																				typeof(CustomCommands));

    }
}
