/*
 * Keeps a working copy of each persisted setting in private fields, which the constructor fills
 * from Properties.Settings.Default. Plain setters change only that copy. Save writes every field
 * back and persists the store, while Load discards unsaved changes by reading the store again.
 * Autostart differs: its setter edits the registry Run key and saves that one value straight away.
 * Groups of flags act as radio choices, and Theme, Appearance and Scales turn them into the
 * strings the clock drawing compares.
 */
using System;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using System.Reflection;

namespace DesktopClock
{
    class SettingsManager
    {
        private double _size;
        public double Size
        {
            get { return _size; }
            set { _size = value; }
        }

        private bool _themeLight;
        public bool ThemeLight
        {
            get { return _themeLight; }
            set { _themeLight = value;}
        }

        private bool _themeDark;
        public bool ThemeDark
        {
            get { return _themeDark; }
            set { _themeDark = value; }
        }


        private bool _outlines;
        public bool Outline
        {
            get { return _outlines; }
            set { _outlines = value; }
        }


        private bool _shadows;
        public bool Shadows
        {
            get { return _shadows; }
            set { _shadows = value;}
        }


        /// <summary>
        /// Depends on ThemeLight alone, so any other state, including both flags false, reads as
        /// "dark".
        /// </summary>
        public string Theme
        {
            get
            {
                if(_themeLight) { return "light"; }
                else { return "dark"; }
            }
        }

        /// <summary>
        /// Used directly as the stroke thickness of the ticks, hands and centre disc: 1 pixel with
        /// outlines on, 0 to hide them.
        /// </summary>
        public double Outlines
        {
            get
            {
                if(_outlines) { return 1;}
                else { return 0; }
            }
        }


        private bool _appearanceThin;
        public bool AppearanceThin
        {
            get { return _appearanceThin; }
            set { _appearanceThin = value;}
        }

        private bool _appearanceNormal;
        public bool AppearanceNormal
        {
            get { return _appearanceNormal; }
            set { _appearanceNormal = value;}
        }

        private bool _appearanceBold;
        public bool AppearanceBold
        {
            get { return _appearanceBold; }
            set { _appearanceBold = value; }
        }

        /// <summary>
        /// Thin wins over normal. When neither is set the result is "bold", whatever AppearanceBold
        /// holds.
        /// </summary>
        public string Appearance
        {
            get
            {
                if(_appearanceThin) { return "thin"; }
                if(_appearanceNormal) { return "normal"; }
                return "bold";
            }
        }


        private bool _scalesMinimal;
        public bool ScalesMinimal
        {
            get { return _scalesMinimal; }
            set { _scalesMinimal = value; }
        }

        private bool _scalesNormal;
        public bool ScalesNormal
        {
            get { return _scalesNormal; }
            set { _scalesNormal = value; }
        }

        private bool _scalesFull;
        public bool ScalesFull
        {
            get { return _scalesFull; }
            set { _scalesFull = value; }
        }

        /// <summary>
        /// Same precedence as Appearance: "minimal" first, then "normal", and otherwise "full",
        /// whatever ScalesFull holds.
        /// </summary>
        public string Scales
        {
            get
            {
                if(_scalesMinimal) { return "minimal"; }
                if(_scalesNormal) { return "normal"; }
                else { return "full"; }
            }
        }


        private bool _secondsPointer;
        public bool SecondsPointer
        {
            get { return _secondsPointer; }
            set { _secondsPointer = value;}
        }


        private bool _clockBorder;
        public bool ClockBorder
        {
            get { return _clockBorder; }
            set { _clockBorder = value; }
        }

        
        private bool _autostart;
        public bool Autostart
        {
            get { return _autostart; }
            // Takes effect at once, independent of Save or a later Load: the registry is changed
            // and then the store is saved. Default.Save persists whatever Default currently holds.
            // The other fields of this instance are not copied into it here, so they stay unsaved
            // until Save.
            set
            {
                _autostart = value;
                if(value) { InstallAutostart(); }
                else { UninstallAutostart(); }
                Properties.Settings.Default.Autostart = _autostart;
                Properties.Settings.Default.Save();
            }
        }

        
        private double _windowX;
        public double WindowX
        {
            get { return _windowX; }
            set { _windowX = value;}
        }

        private double _windowY;
        public double WindowY
        {
            get { return _windowY; }
            set { _windowY = value; }
        }



        /// <summary>
        /// Loads at once, so a new instance reflects the last saved values.
        /// </summary>
        public SettingsManager()
        {
            Load();
        }

        /// <summary>
        /// Overwrites every field and drops unsaved edits, which the settings window's cancel path
        /// relies on. It assigns fields rather than properties, so the Autostart setter and its
        /// registry work do not run.
        /// </summary>
        public void Load()
        {
            _size = Properties.Settings.Default.Size;
            _themeLight = Properties.Settings.Default.ThemeLight;
            _themeDark = Properties.Settings.Default.ThemeDark;
            _outlines = Properties.Settings.Default.Outlines;
            _shadows = Properties.Settings.Default.Shadows;
            _appearanceThin = Properties.Settings.Default.AppearanceThin;
            _appearanceNormal = Properties.Settings.Default.AppearanceNormal;
            _appearanceBold = Properties.Settings.Default.AppearanceBold;
            _scalesMinimal = Properties.Settings.Default.ScalesMinimal;
            _scalesNormal = Properties.Settings.Default.ScalesNormal;
            _scalesFull = Properties.Settings.Default.ScalesFull;
            _secondsPointer = Properties.Settings.Default.SecondsPointer;
            _clockBorder = Properties.Settings.Default.ClockBorder;
            _autostart = Properties.Settings.Default.Autostart;
            _windowX = Properties.Settings.Default.WindowX;
            _windowY = Properties.Settings.Default.WindowY;
        }

        /// <summary>
        /// Copies every field, including the window position and Autostart, and then persists them
        /// with a single Save.
        /// </summary>
        public void Save()
        {
            Properties.Settings.Default.Size = _size;
            Properties.Settings.Default.ThemeLight = _themeLight;
            Properties.Settings.Default.ThemeDark = _themeDark;
            Properties.Settings.Default.Outlines = _outlines;
            Properties.Settings.Default.Shadows = _shadows;
            Properties.Settings.Default.AppearanceThin = _appearanceThin;
            Properties.Settings.Default.AppearanceNormal = _appearanceNormal;
            Properties.Settings.Default.AppearanceBold = _appearanceBold;
            Properties.Settings.Default.ScalesMinimal = _scalesMinimal;
            Properties.Settings.Default.ScalesNormal = _scalesNormal;
            Properties.Settings.Default.ScalesFull = _scalesFull;
            Properties.Settings.Default.SecondsPointer = _secondsPointer;
            Properties.Settings.Default.ClockBorder = _clockBorder;
            Properties.Settings.Default.Autostart = _autostart;
            Properties.Settings.Default.WindowX = _windowX;
            Properties.Settings.Default.WindowY = _windowY;
            Properties.Settings.Default.Save();
        }


        /// <summary>
        /// Registers under the current user's Run key, named after the assembly, with the
        /// executable's path as the command (the assembly itself is a .dll on .NET). Any failure,
        /// including a missing key, ends in the message box rather than an exception, and leaves
        /// autostart off so the setter stores it as off.
        /// </summary>
        void InstallAutostart()
        {
            try
            {
                Assembly curAssembly = Assembly.GetExecutingAssembly();
                using RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
                key.SetValue(curAssembly.GetName().Name, Environment.ProcessPath!);

            }
            catch
            {
                _autostart = false;
                MessageBox.Show("Couldn't install in registry!");
            }
        }

        /// <summary>
        /// Deletes the value named after the assembly. DeleteValue throws when no such value
        /// exists, and a missing key fails on the null reference, so both cases end in the message
        /// box. _autostart is already false here.
        /// </summary>
        void UninstallAutostart()
        {
            try
            {
                Assembly curAssembly = Assembly.GetExecutingAssembly();
                using RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
                key.DeleteValue(curAssembly.GetName().Name);
            }
            catch
            {
                MessageBox.Show("Couldn't uninstall from registry!");
            }
        }
    }
}
