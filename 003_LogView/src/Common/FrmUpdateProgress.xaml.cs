using System;
using System.Windows;

namespace LogView.Common
{
    /// <summary>
    /// Progress popup (fixed size, so callers can centre it) shown on its own thread while a
    /// select task reads the meter; ClosePopup may be called from any thread.
    /// </summary>
    public partial class FrmUpdateProgress : Window
    {
        public enum UpdateType
        {
            /// <summary>
            /// Reading the loggers' configuration.
            /// </summary>
            LoggerSetting
        }

        public FrmUpdateProgress(UpdateType updateType)
        {
            InitializeComponent();
            switch (updateType)
            {
                case UpdateType.LoggerSetting:
                    txtTask.Text = LogView.Common.Language.Language.Default.ReadingLoggerSettings;
                    break;
            }
        }

        /// <summary>
        /// 0..100; call on the popup's thread.
        /// </summary>
        public int ProgressBarValue
        {
            get { return (int)progressBar.Value; }
            set { progressBar.Value = Math.Max(0, Math.Min(100, value)); }
        }

        /// <summary>
        /// Closes the popup on its own thread and waits until it is closed.
        /// </summary>
        public void ClosePopup()
        {
            if (Dispatcher.HasShutdownStarted)
                return;
            if (Dispatcher.CheckAccess())
                Close();
            else
                Dispatcher.Invoke(new Action(Close));
        }
    }
}
