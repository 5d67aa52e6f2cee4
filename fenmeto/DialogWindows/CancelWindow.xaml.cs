using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.IO;

namespace fenmeto.DialogWindows
{
    /// <summary>
    /// Interaction logic for CancelWindow.xaml
    /// </summary>
    public partial class CancelWindow : Window
    {
        csSettings SFSettings = new csSettings();
        FileSystemWatcher fw;
        public CancelWindow()
        {
            InitializeComponent();
            this.windowControlBarThumb.DragDelta += new DragDeltaEventHandler(windowControlBarThumb_DragDelta);
        }
        /// <summary>
        /// Allows the user to drag the window by pressing the left mouse button on the custom title bar and dragging the window.
        /// </summary>
        /// <param name="sender">The Thumb object</param>
        /// <param name="e">The DragDeltaEventArgs contains information about the drag event such as how far the mouse moved</param>
        private void windowControlBarThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // In right-to-left layout the thumb's horizontal change is mirrored, so it is
            // subtracted.
            if (this.FlowDirection == FlowDirection.RightToLeft)
            {
                this.Left -= e.HorizontalChange;
            }
            else
            {
                this.Left += e.HorizontalChange; //Dragging the window requires modifying the left property of the Window
            }
            this.Top += e.VerticalChange; //Modify the top property by the vertical change of the drag
        }
        private void closeWindowButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Watch for the file to be created
        /// </summary>
        private void watchFile()
        {
            // Must match the folder uiMain watches and the test writes to.
            string tempPath = Environment.GetEnvironmentVariable("temp");
            string diagsPath = tempPath + @"\HPSADiags\";

            Directory.CreateDirectory(diagsPath);
            // Every new .txt raises Created; fw_Created acts only on cancelUI.txt.
            fw = new FileSystemWatcher(diagsPath, "*.txt");
            fw.EnableRaisingEvents = true;
            fw.Created += new FileSystemEventHandler(fw_Created);
        }

        /// <summary>
        /// Runs on a watcher thread. The short sleep gives the writer time to close the file before
        /// it is deleted, and Environment.Exit ends the whole process, including any worker
        /// threads.
        /// </summary>
        private void fw_Created(object sender, System.IO.FileSystemEventArgs e)
        {
            if (e.Name == "cancelUI.txt")
            {
                string tempPath = Environment.GetEnvironmentVariable("temp");
                string diagsPath = tempPath + @"\HPSADiags\";
                System.Threading.Thread.Sleep(50);
                File.Delete(diagsPath + "cancelUI.txt");
                Environment.Exit(0);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string tempPath = Environment.GetEnvironmentVariable("temp");
            string diagsPath = tempPath + @"\HPSADiags\";

            // The file may be written before this window loads, when no Created event would
            // follow, so it is checked once before watching starts. It is deleted so a later run
            // does not exit at once.
            if (File.Exists(diagsPath + "cancelUI.txt"))
            {
                File.Delete(diagsPath + "cancelUI.txt");
                Environment.Exit(0);
                return;
            }
            watchFile();
        }
    }
}
