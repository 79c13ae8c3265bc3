using System.Windows.Input;

namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// Defines our general commands.
    /// </summary>
    public static class GeneralCommands
    {
        /// <summary>
        /// A command to exit the application.
        /// </summary>
        private static readonly RoutedCommand s_exitCommand;
        /// <summary>
        /// A command to access the help.
        /// </summary>
        private static readonly RoutedCommand s_helpCommand;
        /// <summary>
        /// A command to display information about fennovan reader.
        /// </summary>
        private static readonly RoutedCommand s_aboutCommand;

        /// <summary>
        /// The command to exit the application.
        /// </summary>
        public static RoutedCommand ExitCommand
        {
            // The three commands are created once in the static constructor, so every caller
            // shares the same RoutedCommand instances.
            get { return s_exitCommand; }
        }

        /// <summary>
        /// The command to access the help.
        /// </summary>
        public static RoutedCommand HelpCommand
        {
            get { return s_helpCommand; }
        }

        /// <summary>
        /// The command to display information about fennovan reader.
        /// </summary>
        public static RoutedCommand AboutCommand
        {
            get { return s_aboutCommand; }
        }

        /// <summary>
        /// Initialize the general commands.
        /// </summary>
        static GeneralCommands()
        {
            // Initialize the ExitCommand.
            s_exitCommand = new RoutedCommand("ExitCommand", typeof(GeneralCommands));
            // Alt+F4 is attached to the command itself, so any command binding for ExitCommand
            // also answers this gesture.
            KeyGesture exitCommandGesture = new KeyGesture(Key.F4, ModifierKeys.Alt);
            s_exitCommand.InputGestures.Add(exitCommandGesture);
            
            // Initialize the HelpCommand.
            s_helpCommand = new RoutedCommand("HelpCommand", typeof(GeneralCommands));
            // F1 opens help wherever HelpCommand is bound; AboutCommand gets no key gesture and is
            // reached only by other means.
            KeyGesture helpCommandGesture = new KeyGesture(Key.F1);
            s_helpCommand.InputGestures.Add(helpCommandGesture);

            // Initialize the AboutCommand.
            s_aboutCommand = new RoutedCommand("AboutCommand", typeof(GeneralCommands));
        }
    }
}
