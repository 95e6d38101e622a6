/*
 * A startup dialog lets the user pick, create or delete a configuration file in the working
 * directory before the main program runs. The constructor scans for *.cfg files, keeps those whose
 * XML root is PxVisionConfig, and preselects the name saved in _LastCfgUsed.lst, falling back to
 * PxVision.cfg. New configurations are copies of PxVision.cfg. After the window closes, the caller
 * reads CloseMode and GetCfgName.
 */
using PxVisionUtility;
using System;
using System.Windows;
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.Xml;
using System.Collections.Generic;

namespace SyleLix
{
    /// <summary>
    /// Interaction logic for StartPxVision.xaml
    /// </summary>
    public partial class StartPxVision : Window
    {
        #region EVENTS

        private void BtnCheckUpdates_Click(object sender, RoutedEventArgs e)
        {
            _RunUpdate();
        }
        private void BtnDel_Click(object sender, RoutedEventArgs e)
        {
            _RemoveCfg();
        }
        private void BtnOkNew_Click(object sender, RoutedEventArgs e)
        {
            _NewCfgName();
        }
        private void StartPxW_Loaded(object sender, RoutedEventArgs e)
        {
            // _InitCombo runs inside the constructor and only sets this flag when PxVision.cfg is
            // missing. The window is then closed here, once loaded, with CloseMode left at 0.
            if (_ForceClose) Close();
        }
        private void BtnStartNoCam_Click(object sender, RoutedEventArgs e)
        {
            CloseMode = 2;
            _Start();
        }
        private void BtnStart_Click(object sender, RoutedEventArgs e)
        {
            CloseMode = 1;
            _Start();
        }
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            CloseMode = 0;
            Close();
        }

        #endregion

        #region VAR

        /// <summary>
        /// 0 means closed through BtnClose or a forced close, 1 is set by BtnStart and 2 by
        /// BtnStartNoCam. Any other way of closing keeps the initial 0.
        /// </summary>
        internal int CloseMode = 0;
        private string _CurrCfg;
        internal string GetCfgName { get { return _CurrCfg; } }
        private readonly List<string> _CfgFound = new List<string>();
        private bool _ForceClose = false;
        #endregion

        #region INIT / START
        public StartPxVision(MainWindow _MyWindow)
        {
            InitializeComponent();
            _InitCombo();
        }
        private void _Start()
        {
            _CurrCfg = ComboCfg.Text;
            // Saving the chosen name lets the next _InitCombo preselect it.
            string LastCfg = Environment.CurrentDirectory+"\\_LastCfgUsed.lst";
            File.WriteAllText(LastCfg,_CurrCfg);
            Close();
        }
        private void _TestCfgFound()
        {
            for (int i=0;i<_CfgFound.Count;i++)
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(_CfgFound[i]);
                    XmlNode n = doc.SelectSingleNode("PxVisionConfig");
                    // A file that fails to load, or whose root element is not PxVisionConfig,
                    // becomes null instead of being removed. This keeps the loop indices valid,
                    // and _InitCombo skips the nulls.
                    if (n == null) _CfgFound[i] = null;
                }
                catch
                {
                    _CfgFound[i] = null;
                }
            }
        }
        private void _InitCombo()
        {
            string Curr = Environment.CurrentDirectory;
            string[] Files = Directory.GetFiles(Curr, "*.cfg");
            bool PxVisionFound = false;
            _CfgFound.AddRange(Files);
            _TestCfgFound();
            for (int i = 0; i < _CfgFound.Count; i++)
            {
                if (_CfgFound[i] == null) continue;
                // Full paths are cut down to bare file names, which are the form the combo box,
                // the saved last name and every later path build all use.
                _CfgFound[i] = Path.GetFileName(_CfgFound[i]);
                if (_CfgFound[i] == "PxVision.cfg") PxVisionFound = true;
                ComboCfg.Items.Add(_CfgFound[i]);
            }
            if (!PxVisionFound)
            {
                string msg = "File PxVision.cfg Not found";
                MessageBox.Show(msg, "SYLELIX", MessageBoxButton.OK, MessageBoxImage.Hand);
                _ForceClose = true;
                CloseMode = 0;
                return;
            }
            string LastCfg = Environment.CurrentDirectory + "\\_LastCfgUsed.lst";
            string LastCfgName;
            // The saved name is used only if it exactly matches a listed item, with case counting.
            // For example, a saved "old.cfg" that has since been deleted leaves Text empty, and
            // the line below falls back to PxVision.cfg.
            if (!File.Exists(LastCfg)) LastCfgName = "PxVision.cfg";
            else LastCfgName = File.ReadAllText(LastCfg);
            ComboCfg.Text = "";
            for (int i = 0; i < ComboCfg.Items.Count; i++)
            {
                if (LastCfgName == ComboCfg.Items[i].ToString())
                {
                    ComboCfg.Text = LastCfgName;
                    break;
                }
            }
            if (ComboCfg.Text == "") ComboCfg.Text = "PxVision.cfg";
        }
        private void _NewCfgName()
        {
            string nName = TxtNewConfig.Text.Trim();
            if (!PxGeneral.GetValidFileName(nName))
            {
                string msg = "FILE NAME ERROR";
                MessageBox.Show(msg, "SYLELIX", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // The check is Contains, not EndsWith: "test" becomes "test.cfg", but "a.cfgx" is kept
            // as is.
            if (!nName.Contains(".cfg")) nName += ".cfg";
            for (int i = 0; i < ComboCfg.Items.Count; i++)
            {
                // The comparison ignores case, so "pxvision.CFG" is rejected as a duplicate of
                // PxVision.cfg.
                if (nName.ToUpper() == ComboCfg.Items[i].ToString().ToUpper())
                {
                    string msg = "FILE NAME ALREADY USED";
                    MessageBox.Show(msg, "SYLELIX", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
            }
            string CfgOriginal = Environment.CurrentDirectory + "\\PxVision.cfg";
            string CfgNew = Environment.CurrentDirectory + "\\" + nName;
            // Overwriting is allowed. The duplicate check only covers listed items, so an existing
            // file that failed the XML test would be replaced.
            File.Copy(CfgOriginal, CfgNew, true);
            ComboCfg.Items.Add(nName);
            ComboCfg.Text = nName;
        }
        private void _RemoveCfg()
        {
            if (ComboCfg.Text == "PxVision.cfg")
            {
                MessageBox.Show("You Can't Remove the Main Configuration..", "SYLELIX", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            MessageBoxResult result = MessageBox.Show("Are You Sure To Remove : "+ComboCfg.Text+"?", "SYLELIX", MessageBoxButton.YesNo, MessageBoxImage.Question,MessageBoxResult.Yes);
            // Only an explicit No cancels, and Yes is the default button.
            if (result == MessageBoxResult.No) return;
            string Cfg = Environment.CurrentDirectory + "\\" + ComboCfg.Text;
            try
            {
                File.Delete(Cfg);
            }
            catch { }
            for (int i=0;i<ComboCfg.Items.Count;i++)
            {
                if (ComboCfg.Items[i].ToString() == ComboCfg.Text)
                {
                    ComboCfg.Items.RemoveAt(i);
                    ComboCfg.Text = "PxVision.cfg";
                    break;
                }
            }
        }
        private bool _RunUpdate()
        {
            Process p;
            string AppPath = Environment.CurrentDirectory + "\\Updater.exe";
            try
            { 
                p = Process.Start(AppPath);
                // The UI thread pauses for half a second after launch. The true result only means
                // a process was started, not that the update succeeded.
                Thread.Sleep(500);
            }
            catch { p = null; }
            if (p == null)
            {
                MessageBox.Show("The Process : " + AppPath + "\nCan not be Executed..", "PXVISION UPDATE ERROR", MessageBoxButton.OK,MessageBoxImage.Hand);
                return false;
            }
            return true;
        }

        #endregion

    }
}
