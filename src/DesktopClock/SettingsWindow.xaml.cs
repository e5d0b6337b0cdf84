/*
 * Shows the settings bound to its own SettingsManager. When it closes by any route, it opens a new
 * clock window built from the persisted settings. Save persists the edits and Cancel reloads them.
 * A close that came from neither button reloads as well, so the new clock's size matches what is
 * stored.
 */
using System.Windows;
using System.Windows.Controls;

namespace DesktopClock
{
    /// <summary>
    /// Логика взаимодействия для SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        readonly SettingsManager setMgr = new SettingsManager();
        /// <summary>
        /// Stays true only when the window is closed some way other than the two buttons.
        /// </summary>
        bool manualClose = true;

        public SettingsWindow()
        {
            InitializeComponent();

            SaveButton.Click += (s, e) => { SaveAndCloseWindow(); };
            CloseButton.Click += (s, e) => { CancelAndCloseWindow(); };
            // Closing fires for every close, so the clock reopens after Save, after Cancel, or
            // after the title-bar close.
            Closing += (s, e) => { OpenMainWindow(); };
            DataContext = setMgr;

        }

        private void SaveAndCloseWindow()
        {
            setMgr.Save();
            manualClose = false;
            Close();
        }
        private void CancelAndCloseWindow()
        {
            setMgr.Load();
            manualClose = false;
            Close();
        }

        private void OpenMainWindow()
        {
            if(manualClose) 
            { 
                setMgr.Load(); 
            }
            MainWindow newClock = new MainWindow
            {
                Width = setMgr!.Size+40,
                Height = setMgr!.Size+40
            };
            newClock.Show();
        }

    }
}
