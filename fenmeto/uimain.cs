/*
 * Shows the status of an external test run, fed by two sources: an XML status file in a folder
 * under the temp directory, and "Progress" and "TimeRemaining" values under a current-user
 * registry key. A background worker polls the registry and a FileSystemWatcher re-reads the XML
 * when it changes. Both run off the UI thread, so every screen change goes through
 * Dispatcher.Invoke to the set* methods. Those methods share testRunning, the countdown span ts
 * and two DispatcherTimers, one for the countdown and one for the animated "in progress" dots. The
 * rest draws custom window chrome: maximize and restore buttons, title-bar dragging, glass
 * borders, scaling by height and a WM_GETMINMAXINFO hook that fits the maximized window to the
 * monitor work area.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.ComponentModel;
using System.Windows.Threading;
using System.IO;
using System.Xml;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Microsoft.Win32;

namespace fenmeto
{
    /// <summary>
    /// Interaction logic for uimain.xaml
    /// </summary>
    public partial class uiMain : Window
    {
        /// <summary>
        /// Used below for translated strings, the right-to-left check, the feedback availability
        /// check and the feedback and help actions.
        /// </summary>
        csSettings HCSettings = new csSettings();
        /// <summary>
        /// Each watcher created by watchFile is added here, so the window keeps a reference to it
        /// for its own lifetime.
        /// </summary>
        private ArrayList watchers = new ArrayList();
        static string tempLocation = System.Environment.GetEnvironmentVariable("temp");
        /// <summary>
        /// Folder holding the status XML; both the constructor and Window_Loaded read the file from
        /// here, and watchFile watches this folder.
        /// </summary>
        string progPath = tempLocation + @"\HPSADiags\";
        /// <summary>
        /// Starts true so that progress and time values seen before any XML result are shown;
        /// setProgress and setTimeRemaining ignore input while it is false.
        /// </summary>
        internal bool testRunning = true;
        /// <summary>
        /// Targets for the two link buttons, stored by setLink and read by lnk1_Click and
        /// lnk2_Click.
        /// </summary>
        string lnk1Redirect = "";
        string lnk2Redirect = "";
        /// <summary>
        /// Help path and topic copied from the XML by readTestFile and passed on by btnHelp_Click;
        /// a missing node keeps the previous value.
        /// </summary>
        string helpRedirect = "";
        string helpTopicID = "";

        public uiMain()
        {
            // Publishes this window under the "uiMain" application property so other code can
            // reach it.
            Application.Current.Properties["uiMain"] = this;
            // Runs before InitializeComponent, so translations are set up before any control is
            // built.
            HCSettings.setTranslationFiles();
            this.InitializeComponent();
            // Insert code required on object creation below this point.

            StateChanged += new EventHandler(fenmeto_StateChanged);
            // The window handle only exists from SourceInitialized on, so the message hook and
            // glass setup are attached there rather than here.
            SizeChanged += new SizeChangedEventHandler(fenmeto_SizeChanged); SourceInitialized += new EventHandler(StyleWindow_SourceInitialized);

            // The worker runs bw_DoWork on a pool thread. The "isRunning" application property
            // must already hold a bool, because the loop unboxes it on every pass and a null value
            // would fail the cast.
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            bw.RunWorkerAsync();
            if (HCSettings.isBidirectionalLanguage() == true)
            {
                FlowDirection = FlowDirection.RightToLeft;
            }
            // Runs after InitializeComponent, because ucFeedback only exists once the XAML is
            // loaded.
            ucFeedback.Content = HCSettings.getResourceTranslation("COMMON_Feedback");
            // Called on the UI thread, so the Dispatcher.Invoke calls inside it run at once rather
            // than being queued.
            getInitialSettings(progPath + @"mellaNia.xml");
        }

        /// <summary>
        /// Reads the current status first, then seeds progress and time from the registry, then
        /// starts watching for later changes. It finally applies the first scale, using the loaded
        /// ActualHeight.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            readTestFile(progPath + @"mellaNia.xml");

            // CreateSubKey opens the key, or creates it if absent. GetValue returns null for a
            // missing value.
            RegistryKey hkcu = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\MellaDor\FendeFen");
            string progress = (string)hkcu.GetValue("Progress");
            string timeRemaining = (string)hkcu.GetValue("TimeRemaining");
            hkcu.Close();
            // Only the string "0" is skipped. A missing value (null) still passes, and Convert
            // then turns null into 0.
            if (progress != "0")
            {
                SetProgCallback spc = new SetProgCallback(setProgress);
                this.Dispatcher.Invoke(DispatcherPriority.Normal, spc, progress);
            }
            if (timeRemaining != "0")
            {
                SetTRCallback stc = new SetTRCallback(setTimeRemaining);
                this.Dispatcher.Invoke(DispatcherPriority.Normal, stc, timeRemaining);
            }
            watchFile();

            this.MainScrollerHeight = ActualHeight;
            updateAfterResize();
        }

        /// <summary>
        /// Keeps the last seen strings and pushes a value to the UI only when the registry copy
        /// differs. Invoke blocks this thread until the UI thread has run the setter. The loop ends
        /// when "isRunning" turns false, and the key is closed after it.
        /// </summary>
        void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            RegistryKey hkcu = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\MellaDor\FendeFen");
            SetProgCallback spc = new SetProgCallback(setProgress);
            SetTRCallback stc = new SetTRCallback(setTimeRemaining);
            string timeRemaining = (string)hkcu.GetValue("TimeRemaining");
            string progress = (string)hkcu.GetValue("Progress");
            while ((bool)Application.Current.Properties["isRunning"] == true)
            {
                // Called once on every pass of the loop, before the registry is read.
                regMonitor.startMonitor();
                string progressCheck = (string)hkcu.GetValue("Progress");
                string timeRemainingCheck = (string)hkcu.GetValue("TimeRemaining");
                // String inequality compares contents, and a value that appears or disappears
                // (null against text) also counts as a change.
                if (progressCheck != progress)
                {
                    progress = (string)hkcu.GetValue("Progress");
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, spc, progress);
                }
                if (timeRemainingCheck != timeRemaining)
                {
                    // Stops the running countdown so that only the new timer created by
                    // setTimeRemaining ticks against ts.
                    if (timer != null)
                    {
                        timer.Stop();
                    }
                    timeRemaining = (string)hkcu.GetValue("TimeRemaining");
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, stc, timeRemaining);
                }
            }
            hkcu.Close();
        }

        //---------------------------------------------------------------------
        // Watch for changes in test file
        //---------------------------------------------------------------------
        private void watchFile()
        {
            // progPath must exist when the window loads, since the FileSystemWatcher constructor
            // rejects a missing directory; only *.xml names raise events.
            FileSystemWatcher watcher = new FileSystemWatcher(progPath, "*.xml");
            watcher.EnableRaisingEvents = true;
            // Changed and Created are raised on pool threads, which is why readTestFile routes all
            // UI updates through the Dispatcher.
            watcher.Changed += new FileSystemEventHandler(fw_Changed);
            watcher.Created += new FileSystemEventHandler(fw_Created);
            watchers.Add(watcher);
        }

        //---------------------------------------------------------------------
        // Creation Event
        //---------------------------------------------------------------------
        void fw_Created(object sender, FileSystemEventArgs e)
        {
            // Exact, case-sensitive name match; other XML files in the folder are ignored.
            if (e.Name == "mellaNia.xml")
            {
                readTestFile(e.FullPath);
            }
        }

        //---------------------------------------------------------------------
        // Change Event
        //---------------------------------------------------------------------
        void fw_Changed(object sender, FileSystemEventArgs e)
        {
            if(e.Name == "mellaNia.xml")
            {
                readTestFile(e.FullPath);
            }
        }

        //---------------------------------------------------------------------
        // Read the information out of the xml
        //---------------------------------------------------------------------
        private void readTestFile(string path)
        {
            // Runs on the UI thread from Window_Loaded and on watcher threads afterwards. Any
            // exception, including a final load failure, malformed numbers or missing link
            // children, ends the read silently, leaving the screen and fields as they were.
            try
            {
                XmlDocument doc = new XmlDocument();
                // Up to 10 loads, 100 ms apart. Attempts 1 to 9 sleep after an IOException, so
                // about 900 ms pass before attempt 10 rethrows into the outer catch.
                for (int attempt = 1; ; attempt++)
                {
                    // the test may still hold the file it has just changed
                    try
                    {
                        doc.Load(path);
                        break;
                    }
                    catch (IOException)
                    {
                        if (attempt == 10)
                            throw;
                        System.Threading.Thread.Sleep(100);
                    }
                }

                // runTest 1 shows the running state. runTest 0 shows a result: testResult 1 means
                // fail and 0 means pass, and any other value changes neither. Non-numeric text
                // makes Convert.ToInt32 throw, which skips everything after it, links and help
                // included.
                XmlNode testRun = doc.SelectSingleNode("/mellaNia/runTest");
                if (testRun != null && (Convert.ToInt32(testRun.InnerText) == 1))
                {
                    SetTextCallback stc = new SetTextCallback(setTestRunning);
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, stc);
                }
                else if (testRun != null && (Convert.ToInt32(testRun.InnerText) == 0))
                {
                    XmlNode testStatus = doc.SelectSingleNode("/mellaNia/testResult");
                    if (testStatus != null && (Convert.ToInt32(testStatus.InnerText) == 1))
                    {
                        SetTextCallback terr = new SetTextCallback(setTestFailed);
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, terr);
                    }
                    else if (testStatus != null && (Convert.ToInt32(testStatus.InnerText) == 0))
                    {
                        SetTextCallback tpass = new SetTextCallback(setTestPassed);
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, tpass);
                    }
                    // Descriptions are applied only when runTest is 0; the second one is optional
                    // and defaults to an empty string.
                    XmlNode description = doc.SelectSingleNode("/mellaNia/testResultDescription");
                    XmlNode description2 = doc.SelectSingleNode("/mellaNia/testResultDescription2");

                    if (description != null)
                    {
                        string d = description.InnerText;
                        string d2 = (description2 != null) ? description2.InnerText : "";
                        SetDescriptionCallback Ddc = new SetDescriptionCallback(setDescription);
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, Ddc, d, d2);
                    }
                }
                // Links are read whatever the run state. A missing index becomes -1, which setLink
                // ignores. A missing linkText or linkRedirect throws and stops the remaining links
                // and the help fields.
                XmlNodeList links = doc.SelectNodes("/mellaNia/link");
                foreach (XmlNode link in links)
                {
                    int index = link.SelectSingleNode("index") != null ? Convert.ToInt32(link.SelectSingleNode("index").InnerText) : -1;
                    string description = link.SelectSingleNode("linkText").InnerText;
                    string redirect = link.SelectSingleNode("linkRedirect").InnerText;
                    SetLinkCallback Ldc = new SetLinkCallback(setLink);
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, Ldc, index, description, redirect);
                }

                // Help settings are stored here rather than through the Dispatcher, because they
                // are only plain fields that btnHelp_Click reads later.
                XmlNode helpRedirectXml = doc.SelectSingleNode("/mellaNia/helpFilePath");
                XmlNode helpTopic = doc.SelectSingleNode("/mellaNia/helpTopicID");

                if (helpRedirectXml != null)
                {
                    this.helpRedirect = helpRedirectXml.InnerText;
                }
                if (helpTopic != null)
                {
                    this.helpTopicID = helpTopic.InnerText;
                }
            }
            catch { }
        }

        //---------------------------------------------------------------------
        // Reads the intial setup information from the xml
        //---------------------------------------------------------------------
        private void getInitialSettings(string path) 
        {
            // A single load with no retry; a missing or invalid file leaves the XAML defaults in
            // place. Each setting is optional and applied only when its node exists.
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(path);

                XmlNode title = doc.SelectSingleNode("/mellaNia/title");
                if (title != null)
                {
                    SetTitleCallback spc = new SetTitleCallback(setTitle);
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, spc, title.InnerText);
                }
                XmlNode refresh = doc.SelectSingleNode("/mellaNia/refreshVisible");
                if (refresh != null)
                {
                    SetButtonCallback sbc = new SetButtonCallback(setRefreshVisibility);
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, sbc, refresh.InnerText);
                }
                XmlNode help = doc.SelectSingleNode("/mellaNia/helpVisible");
                if (help != null)
                {
                    SetButtonCallback sbc = new SetButtonCallback(setHelpVisibility);
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, sbc, help.InnerText);
                }
                XmlNode feedback = doc.SelectSingleNode("/mellaNia/feedbackVisible");
                if (feedback != null)
                {
                    SetButtonCallback sbc = new SetButtonCallback(setFeedbackVisibility);
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, sbc, feedback.InnerText);
                }
            }
            catch { }
        }

        /// <summary>
        /// Sets both the custom title-bar label and Window.Title, so the same text also serves as
        /// the window's system title.
        /// </summary>
        internal void setTitle(string title) 
        {
            ucAppName.Content = title;
            Title = title;
        }

        internal void setDescription(string description, string description2)
        {
            lblDescription.Text = description;
            lblDescription2.Text = description2;
        }

        //---------------------------------------------------------------------
        // Control which of the buttons are visible or not
        //---------------------------------------------------------------------
        internal void setRefreshVisibility(string choice)
        {
            // Case-insensitive by lowering. Any text other than true or false leaves visibility as
            // it is. Hidden keeps the layout space, unlike Collapsed.
            if(choice.ToLower() == "true")
            {
                btnRefresh.Visibility = Visibility.Visible;
                lblRefresh.Visibility = Visibility.Visible;
            }
            else if (choice.ToLower() == "false")
            {
                btnRefresh.Visibility = Visibility.Hidden;
                lblRefresh.Visibility = Visibility.Hidden;
            }
        }
        internal void setHelpVisibility(string choice)
        {
            if (choice.ToLower() == "true")
            {
                btnHelp.Visibility = Visibility.Visible;
                lblHelp.Visibility = Visibility.Visible;
            }
            else if (choice.ToLower() == "false")
            {
                btnHelp.Visibility = Visibility.Hidden;
                lblHelp.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Shown only for "true" when isCFAvailable is also true, and hidden for "false" or when it
        /// is not available. For example, "yes" with feedback available changes nothing.
        /// </summary>
        internal void setFeedbackVisibility(string choice)
        {
            if (choice.ToLower() == "true" && HCSettings.isCFAvailable())
            {
                btnFeedback.Visibility = Visibility.Visible;
                ucFeedback.Visibility = Visibility.Visible;
            }
            else if (choice.ToLower() == "false" || !HCSettings.isCFAvailable())
            {
                btnFeedback.Visibility = Visibility.Hidden;
                ucFeedback.Visibility = Visibility.Hidden;
            }
        }

        //---------------------------------------------------------------------
        // Functions used to set the information on the screen
        //---------------------------------------------------------------------
        internal void setTestPassed()
        {
            // Ends the dots animation before the fixed result text is written, or the next tick
            // would edit it.
            if (runningTimer != null)
            {
                runningTimer.Stop();
            }
            // Result text is built from two translated pieces, for example a translated "result"
            // label, then ": ", then the translated pass word.
            lblBatOne.Text = HCSettings.getResourceTranslation("strTestResults_Desc1") + ": " + HCSettings.getResourceTranslation("COMMON_Pass");
            // Refresh is disabled while a run is in progress; a pass or fail result is what
            // enables it again.
            btnRefresh.IsEnabled = true;
            if (timer != null)
            {
                timer.Stop();
            }
            // Cleared so that late progress or time values from the registry no longer reappear
            // after the result is shown.
            testRunning = false;
            lblTimeRemaining.Visibility = Visibility.Hidden;
            percentComplete.Visibility = Visibility.Hidden;
        }

        internal void setTestFailed()
        {
            // Same steps as setTestPassed apart from the result word.
            if (runningTimer != null)
            {
                runningTimer.Stop();
                runningTimer.IsEnabled = false;
            }
            lblBatOne.Text = HCSettings.getResourceTranslation("strTestResults_Desc1") + ": " + HCSettings.getResourceTranslation("COMMON_Fail");
            btnRefresh.IsEnabled = true;
            if (timer != null)
            {
                timer.Stop();
            }
            testRunning = false;
            lblTimeRemaining.Visibility = Visibility.Hidden;
            percentComplete.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// May be called repeatedly as the XML is rewritten during a run, so the dots timer is
        /// created only when none is enabled; otherwise ticks would stack.
        /// </summary>
        internal void setTestRunning()
        {
            this.testRunning = true;
            // The text ends in "..." so the first tick strips it. Ticks then add one dot at a
            // time, cycling through four states roughly every 1.33 s at 0.333 s per tick.
            lblBatOne.Text = HCSettings.getResourceTranslation("strMessageTestInProgress") + "...";
            if (runningTimer == null || !runningTimer.IsEnabled)
            {
                runningTimer = new DispatcherTimer();
                runningTimer.Interval = TimeSpan.FromSeconds(.333);
                runningTimer.IsEnabled = true;
                runningTimer.Tick += new EventHandler(runningTimer1_Tick);
                runningTimer.Start();
            }
            // Clears the previous result description while a new run is in progress.
            lblDescription.Text = "";
            btnRefresh.IsEnabled = false;
        }

        internal void setProgress(string prog)
        {
            if (testRunning)
            {
                percentComplete.Visibility = Visibility.Visible;
                percentComplete.Value = Convert.ToDouble(prog);
            }
        }

        internal void setTimeRemaining(string timeRemaining)
        {
            if (testRunning)
            {
                lblTimeRemaining.Visibility = Visibility.Visible;
                DateTime now = DateTime.Now;
                // Adding and then subtracting now leaves a span equal to the given seconds; for
                // example "3725" gives 01:02:05. Hours excludes whole days, so 90000 seconds shows
                // 01:00:00.
                ts = now.AddSeconds(Convert.ToInt32(timeRemaining)).Subtract(now);
                lblTimeRemaining.Text = HCSettings.getResourceTranslation("strTimeRemaining") + ": " + String.Format("{0:00}", ts.Hours) + ":" + String.Format("{0:00}", ts.Minutes) + ":" + String.Format("{0:00}", ts.Seconds);
                // A new timer is made on each call; bw_DoWork stops the previous one before
                // calling this.
                timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(1.0);
                timer.Tick += new EventHandler(timer1_Tick);
                timer.Start();
            }
        }

        /// <summary>
        /// Index 0 maps to lnk1 and 1 to lnk2, and other indexes are ignored. The redirect is
        /// stored even when the button ends up hidden.
        /// </summary>
        internal void setLink(int index, string descritpion, string redirect)
        {
            Button lnk;
            if(index == 0)
            {
                lnk = lnk1;
                lnk1Redirect = redirect;
            }
            else if(index == 1)
            {
                lnk = lnk2;
                lnk2Redirect = redirect;
            }
            else
            {
                return;
            }

            // A button with no text or no target is hidden rather than shown empty.
            if (descritpion == null || descritpion == "" || redirect == null || redirect == "")
            {
                lnk.Visibility = Visibility.Hidden;
            }
            else
            {
                lnk.Content = descritpion;
                lnk.Visibility = Visibility.Visible;
            }
        }
        //---------------------------------------------------------------------
        // Functions to change the countdown connected to a timer
        //---------------------------------------------------------------------
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Counts ts down by one second per tick, floors it at zero and stops at zero. For
            // example, 00:00:01 becomes 00:00:00, is shown, and then the timer stops.
            try
            {
                ts = ts.Subtract(new TimeSpan(0, 0, 1));
                if (ts < TimeSpan.Zero)
                    ts = TimeSpan.Zero;
                lblTimeRemaining.Text = HCSettings.getResourceTranslation("strTimeRemaining") + ": " + String.Format("{0:00}", ts.Hours) + ":" + String.Format("{0:00}", ts.Minutes) + ":" + String.Format("{0:00}", ts.Seconds);
                if (ts.Hours == 0 && ts.Minutes == 0 && ts.Seconds == 0)
                {
                    timer.Stop();
                }
            }
            catch { }
        }

        //---------------------------------------------------------------------
        // Functions to change the dots that come at the end of the "In Progress" text
        //---------------------------------------------------------------------
        private void runningTimer1_Tick(object sender, EventArgs e)
        {
            try
            {
                // The dot animation relies on the "..." being at the end of the text, since
                // Substring removes the last three characters.
                if (lblBatOne.Text.Contains("..."))
                {
                    lblBatOne.Text = lblBatOne.Text.Substring(0, lblBatOne.Text.Length - 3);
                }
                else
                {
                    lblBatOne.Text = lblBatOne.Text + ".";
                }
            }
            catch { }
        }

        //---------------------------------------------------------------------
        // Method called when the size of the window changes
        //---------------------------------------------------------------------
        internal void fenmeto_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The new height drives the scale in updateAfterResize. The border style depends on
            // state: maximized gives black, glass composition gives transparent with 10 padding,
            // and otherwise gray with no padding.
            double height = e.NewSize.Height;
            MainScrollerHeight = height;
            if (WindowState == WindowState.Maximized)
            {
                SetonMaximizeBorder();
                brdMain.Padding = new Thickness(10);
            }
            else if (GlassHelper.DwmIsCompositionEnabled())
            {
                brdMain.Background = Brushes.Transparent;
                brdMain.Padding = new Thickness(10);
            }
            else
            {
                brdMain.Background = Brushes.Gray;
                brdMain.Padding = new Thickness(0);
            }
            updateAfterResize();
        }
        //-----------------------------
        // Method called when the window state changes
        //-----------------------------
        private void fenmeto_StateChanged(object sender, EventArgs e)
        {
            // Swaps the maximize and restore buttons and hides the resize grip while maximized,
            // since a maximized window is not resized by dragging.
            switch (WindowState)
            {
                case WindowState.Normal:
                    PART_MaximizeButton.Visibility = Visibility.Visible;
                    PART_RestoreButton.Visibility = Visibility.Collapsed;
                    windowResizeGrip.Visibility = Visibility.Visible;
                    break;
                case WindowState.Minimized:
                    PART_MaximizeButton.Visibility = Visibility.Visible;
                    PART_RestoreButton.Visibility = Visibility.Collapsed;
                    windowResizeGrip.Visibility = Visibility.Visible;
                    break;
                case WindowState.Maximized:
                    PART_MaximizeButton.Visibility = Visibility.Collapsed;
                    PART_RestoreButton.Visibility = Visibility.Visible;
                    windowResizeGrip.Visibility = Visibility.Hidden;
                    break;
            }
        }

        //-----------------------------
        // General Methods
        //-----------------------------
        public override void OnApplyTemplate()
        {
            // Grows both dimensions by the shadow margin field once the template is applied.
            base.OnApplyTemplate();
            Width = Width + this._controlTemplateOuterShadowSize;
            Height = Height + this._controlTemplateOuterShadowSize;
        }

        /// <summary>
        /// Height last seen on load or resize; updateAfterResize scales the border from it.
        /// </summary>
        private double MainScrollerHeight
        {
            get { return this._MainScrollerHeight; }
            set { this._MainScrollerHeight = value; }

        }

        private void SetonMaximizeBorder()
        {
            this.brdMain.Background = Brushes.Black;
        }
        private void StyleWindow_SourceInitialized(object sender, EventArgs e)
        {
            // The HwndSource gives access to the native message loop, so WindowProc can see
            // WM_GETMINMAXINFO.
            HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            if (source != null)
            {
                source.AddHook(WindowProc);
            }
            GlassHelper.ExtendGlassFrame(this, new Thickness(20));
        }

        /// <summary>
        /// Only WM_GETMINMAXINFO is marked handled; every other message keeps its default
        /// processing.
        /// </summary>
        private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr
        lParam, ref bool handled)
        {
            if (msg == Win32.WM_GETMINMAXINFO)
            {
                WmGetMinMaxInfo(hwnd, lParam);
                handled = true;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Reads the native MINMAXINFO, fits the maximized bounds to the work area of the nearest
        /// monitor, and writes the struct back. For example, a 1920x1080 monitor with a 40-pixel
        /// taskbar at the bottom gives position (0,0) and size 1920x1040. With a 60-pixel taskbar
        /// on the left, it gives position (60,0) and size 1860x1080.
        /// </summary>
        private void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            Win32.MINMAXINFO mmi = (Win32.MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(Win32.MINMAXINFO));
            IntPtr monitor = Win32.MonitorFromWindow(hwnd,
            Win32.MONITOR_DEFAULTTONEAREST);
            if (monitor != IntPtr.Zero)
            {
                Win32.MONITORINFO monitorInfo = new Win32.MONITORINFO();
                Win32.GetMonitorInfo(monitor, monitorInfo);
                Win32.RECT rcWorkArea = monitorInfo.rcWork;
                Win32.RECT rcMonitorArea = monitorInfo.rcMonitor;
                mmi.ptMaxPosition.x = Math.Abs(rcWorkArea.Left -
                rcMonitorArea.Left);
                mmi.ptMaxPosition.y = Math.Abs(rcWorkArea.Top - rcMonitorArea.Top);
                mmi.ptMaxSize.x = Math.Abs(rcWorkArea.Right - rcWorkArea.Left);
                mmi.ptMaxSize.y = Math.Abs(rcWorkArea.Bottom - rcWorkArea.Top);
                // Keeps the native minimum tracking size no smaller than MinWidth and MinHeight,
                // truncated to whole pixels.
                mmi.ptMinTrackSize.x = Math.Max((int)this.MinWidth, mmi.ptMinTrackSize.x);
                mmi.ptMinTrackSize.y = Math.Max((int)this.MinHeight, mmi.ptMinTrackSize.y);
            }
            // Runs even when no monitor was found, in which case the struct is written back
            // unchanged.
            Marshal.StructureToPtr(mmi, lParam, true);
        }

        private void PART_TitleBarThumb_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Any state other than Normal, in practice Maximized, goes back to Normal.
            if (this.WindowState == WindowState.Normal)
            {
                this.WindowState = WindowState.Maximized;
            }
            else
            {
                this.WindowState = WindowState.Normal;
            }
        }

        //---------------------------------------------------------------------
        // Button Events Handler
        //---------------------------------------------------------------------
        private void PART_MaximizeButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.WindowState = WindowState.Maximized;
        }
        private void PART_RestoreButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.WindowState = WindowState.Normal;
        }

        private void PART_CloseButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        private void PART_TitleBarThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            // In right-to-left flow the thumb's horizontal axis is mirrored, so the change is
            // subtracted to move the window with the mouse.
            if (this.FlowDirection == FlowDirection.RightToLeft)
            {
                this.Left -= e.HorizontalChange;
            }
            else
            {
                this.Left += e.HorizontalChange;
            }
            this.Top += e.VerticalChange;
        }

        private void PART_MinimizeButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void updateAfterResize()
        {
            // Scale is height divided by 640, floored at 0.74. For example, 480 gives 0.75, 400
            // gives 0.625 and is raised to 0.74, and 1280 gives 2.
            double val = MainScrollerHeight / 640;
            if (val < .74)
            {
                val = .74;
            }


            ScaleTransform LayoutTransform = new ScaleTransform(val, val, .5, .5);
            brdMain.LayoutTransform = LayoutTransform;
        }

        private void btnFeedback_Click(object sender, RoutedEventArgs e)
        {
            HCSettings.launchFeedback();
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Deletes the old registry values first, so their stale numbers are not shown for the
            // new run.
            initializeRegistry();
            btnRefresh.IsEnabled = false;
            testRunning = true;
            ProcessStartInfo startInfo = new ProcessStartInfo();
            // Starts the program stored in the "Path" application property. Disposing the Process
            // object only releases it; the started program keeps running.
            startInfo.FileName = (string)Application.Current.Properties["Path"];
            Process p = new Process();
            p.StartInfo = startInfo;
            p.Start();
            p.Dispose();
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passes the topic and path from the latest XML read; any failure is swallowed.
                HCSettings.launchSolutionViewer(helpTopicID, helpRedirect);
            }
            catch { }
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {

        }

        private void lnk1_Click(object sender, RoutedEventArgs e)
        {
            string filePath = "";
            string filArguments = "";
            try
            {
                // Splits at the first ".exe": "C:\tools\app.exe /s" gives FileName
                // "C:\tools\app.exe" and Arguments " /s". The match is case-sensitive, so a target
                // with ".EXE" is used whole as the FileName.
                if (lnk1Redirect.IndexOf(".exe") != -1)
                {
                    filePath = lnk1Redirect.Substring(0, lnk1Redirect.IndexOf(".exe") + 4);
                    filArguments = lnk1Redirect.Substring((lnk1Redirect.IndexOf(".exe") + 4));
                }
                else
                {
                    filePath = lnk1Redirect;
                }
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = filePath;
                startInfo.Arguments = filArguments;
                Process p = new Process();
                p.StartInfo = startInfo;
                p.Start();
                p.Dispose();
            }
            catch { }
        }

        private void lnk2_Click(object sender, RoutedEventArgs e)
        {
            string filePath = "";
            string filArguments = "";
            try
            {
                // Same splitting of the target into program and arguments as lnk1_Click.
                if (lnk2Redirect.IndexOf(".exe") != -1)
                {
                    filePath = lnk2Redirect.Substring(0, lnk2Redirect.IndexOf(".exe") + 4);
                    filArguments = lnk2Redirect.Substring((lnk2Redirect.IndexOf(".exe") + 4));
                }
                else
                {
                    filePath = lnk2Redirect;
                }
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = filePath;
                startInfo.Arguments = filArguments;
                Process p = new Process();
                p.StartInfo = startInfo;
                p.Start();
                p.Dispose();
            }
            catch { }
        }

        private void initializeRegistry()
        {
            RegistryKey hkcu = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\MellaDor\FendeFen");
            // DeleteValue with false as its second argument does not throw when the value is
            // already absent.
            hkcu.DeleteValue("Progress", false);
            hkcu.DeleteValue("TimeRemaining", false);
            hkcu.Close();
        }

        //---------------------------------------------------------------------
        // Variable Declarations
        //---------------------------------------------------------------------
        private double _MainScrollerHeight;
        private BackgroundWorker bgUpdater;
        /// <summary>
        /// Countdown timer; replaced on each setTimeRemaining call and stopped by a result, by a
        /// new time value, or when it reaches zero.
        /// </summary>
        private DispatcherTimer timer;
        /// <summary>
        /// Dots timer; it exists only while a run is shown and is stopped by either result.
        /// </summary>
        private DispatcherTimer runningTimer;
        /// <summary>
        /// Remaining time shared by setTimeRemaining, which sets it, and timer1_Tick, which counts
        /// it down.
        /// </summary>
        private TimeSpan ts;
        private double _controlTemplateOuterShadowSize;

        
        //---------------------------------------------------------------------
        // Set Callbacks
        //---------------------------------------------------------------------
        private delegate void SetProgCallback(string progress);
        /// <summary>
        /// These delegate types match the setter signatures, so the setters can be passed with
        /// their arguments to Dispatcher.Invoke.
        /// </summary>
        private delegate void SetTRCallback(string timeRemaining);
        private delegate void SetTextCallback();
        private delegate void SetButtonCallback(string buttonChoice);
        private delegate void SetTitleCallback(string t);
        private delegate void SetDescriptionCallback(string d, string d2);
        private delegate void SetLinkCallback(int index, string description, string redirectUrl);
    }
}
