/*
 * Code-behind for a window that displays parsed MAML content in MAMLContent and draws its own
 * title-bar buttons, resize grips, zoom, print, back navigation and expand/collapse links. The
 * constructor loads translations and localizes labels, then hooks SourceInitialized so that, once
 * the native window exists, WindowProc can answer WM_GETMINMAXINFO with the nearest monitor's work
 * area. The right and bottom grip handlers share isResizing and startPt across mouse-down, move
 * and up. Printing temporarily rescales, extends and restyles MAMLContent, then undoes each
 * change; makeTextBlack and returnText must walk the same element types for that undo to be
 * complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Printing;
using XmlViewerHPSFv2.Controls;

namespace XmlViewerHPSFv2
{
    public partial class MamlWindow : Window
    {
        /// <summary>
        /// Passed to MonitorFromWindow so a window that spans monitors or lies outside all of them
        /// still resolves to the nearest one instead of none.
        /// </summary>
        private const int MONITOR_DEFAULTTONEAREST = 0x00000002;

        /// <summary>
        /// Shared by the right and bottom grips: set on left-button down, cleared on mouse-up, and
        /// checked by every move and up handler.
        /// </summary>
        private bool isResizing = false;
        /// <summary>
        /// Press point in the capturing grip's own coordinates; each move measures its offset from
        /// this point.
        /// </summary>
        private Point startPt;
        /// <summary>
        /// Floor for the grip-driven resize only; it is separate from the WPF MinWidth/MinHeight
        /// read in WmGetMinMaxInfo.
        /// </summary>
        private double WindowMinwidth = 200;
        private double WindowMinheight = 200;
        /// <summary>
        /// Supplies the translated label texts and launches customer feedback for this window.
        /// </summary>
        private csSettings SFSettings = new csSettings();

        public MamlWindow()
        {
            InitializeComponent();

            SFSettings.setTranslationFiles();

            // Right-to-left languages mirror the whole window's layout, which child elements
            // inherit unless they set their own FlowDirection.
            if (SFSettings.isBidirectionalLanguage())
            {
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }
            // The native handle exists only after SourceInitialized, so the message hook is
            // attached there; SizeChanged keeps the maximize/restore buttons in step with
            // WindowState.
            this.SourceInitialized += new EventHandler(StyleWindow_SourceInitialized);
            this.SizeChanged += new SizeChangedEventHandler(MamlWindow_SizeChanged);

            this.ucFeedback.Content = SFSettings.getResourceTranslation("COMMON_Feedback_short");
            this.txtShowAll.Text = SFSettings.getResourceTranslation("Viewer_Show_all");
            this.txtHideAll.Text = SFSettings.getResourceTranslation("Viewer_Hide_all");
            this.txtBack.Text = SFSettings.getResourceTranslation("COMMON_Back");

            // When customer feedback is not available, both the button and its label are hidden;
            // Hidden still reserves their layout space.
            if (csSettings.isCFAvailable() == false)
            {
                // Make the feedback layover invisble
                this.btnFeedback.Visibility = System.Windows.Visibility.Hidden;
                this.ucFeedback.Visibility = System.Windows.Visibility.Hidden;
            }

            // Shows the current topic ID; a missing "topicID" key yields null and so an empty
            // label.
            this.automatedTestingLabel.Content = (String)Application.Current.Properties["topicID"];
        }

        /// <summary>
        /// Starts a right-edge resize: capturing the mouse keeps move and up events going to grip_r
        /// even after the pointer leaves it.
        /// </summary>
        private void grip_RMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Mouse.Capture(grip_r);
                startPt = e.GetPosition(grip_r);
                isResizing = true;
            }
        }

        /// <summary>
        /// Applies the final horizontal offset, then ends the resize and releases capture.
        /// </summary>
        private void grip_RMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (isResizing == true)
            {
                Point newPt = e.GetPosition(grip_r);
                // Example: Width 500, startPt.X 4, newPt.X 30 gives 526; any result at or below
                // WindowMinwidth (200) sets the width to exactly 200.
                double tmpX = this.Width + newPt.X - startPt.X;
                if (tmpX > WindowMinwidth)
                {
                    this.Width = this.Width + newPt.X - startPt.X;
                }
                else
                {
                    this.Width = WindowMinwidth;
                }

                isResizing = false;
                grip_r.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Live horizontal resize while captured, with the same clamp as grip_RMouseUp, so this
        /// grip cannot drag the width below WindowMinwidth.
        /// </summary>
        private void grip_RMouseMove(object sender, MouseEventArgs e)
        {
            if (isResizing == true)
            {
                Point newPt = e.GetPosition(grip_r);
                double tmpX = this.Width + newPt.X - startPt.X;
                if (tmpX > WindowMinwidth)
                {
                    this.Width = this.Width + newPt.X - startPt.X;
                }
                else
                {
                    this.Width = WindowMinwidth;
                }
            }
        }

        /// <summary>
        /// Bottom-edge counterpart of grip_RMouseDown, capturing grip_b and reusing the same
        /// startPt and isResizing fields.
        /// </summary>
        private void grip_BMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Mouse.Capture(grip_b);
                startPt = e.GetPosition(grip_b);
                isResizing = true;
            }
        }

        /// <summary>
        /// Vertical version of grip_RMouseUp: Height 400, startPt.Y 2, newPt.Y 52 gives 450; a
        /// result of 200 or less becomes WindowMinheight.
        /// </summary>
        private void grip_BMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (isResizing == true)
            {
                Point newPt = e.GetPosition(grip_b);

                double tmpY = this.Height + newPt.Y - startPt.Y;
                if (tmpY > WindowMinheight)
                {
                    this.Height = this.Height + newPt.Y - startPt.Y;
                }
                else
                {
                    this.Height = WindowMinheight;
                }

                isResizing = false;
                grip_b.ReleaseMouseCapture();
            }
        }

        private void grip_BMouseMove(object sender, MouseEventArgs e)
        {
            if (isResizing == true)
            {
                Point newPt = e.GetPosition(grip_b);

                double tmpY = this.Height + newPt.Y - startPt.Y;
                if (tmpY > WindowMinheight)
                {
                    this.Height = this.Height + newPt.Y - startPt.Y;
                }
                else
                {
                    this.Height = WindowMinheight;
                }
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove blocks until the button is released, so the ClickCount check runs only
            // after any drag ends; a double-click toggles between maximized and normal.
            this.DragMove();
            if (e.ClickCount == 2)
            {
                // Maximize
                if (this.WindowState == WindowState.Normal)
                {
                    this.WindowState = WindowState.Maximized;
                }
                else
                // Restore
                {
                    this.WindowState = WindowState.Normal;
                }
            }
        }

        /// <summary>
        /// Toggles between Normal and Maximized; a minimized window also falls into the else branch
        /// and is set to Normal.
        /// </summary>
        private void Max_button_Click(object sender, RoutedEventArgs e)
        {
            // Maximize
            if (this.WindowState == WindowState.Normal)
            {
                this.WindowState = WindowState.Maximized;
            }
            else
            // Restore
            {
                this.WindowState = WindowState.Normal;
            }
        }

        private void SetonMaximizeBorder()
        {
            brdMain.Background = Brushes.Black;
        }

        /// <summary>
        /// Runs on every size change: while maximized the border turns black with 10 padding, the
        /// restore button replaces maximize, and close_in_corner narrows from 16 to 6; otherwise
        /// all of this is reversed.
        /// </summary>
        internal void MamlWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                SetonMaximizeBorder();
                brdMain.Padding = new Thickness(10);
                this.PART_MaximizeButton.Visibility = Visibility.Hidden;
                this.PART_RestoreButton.Visibility = Visibility.Visible;
                this.close_in_corner.Width = 6;
            }
            else
            {
                brdMain.Background = Brushes.Transparent;
                brdMain.Padding = new Thickness(0);
                this.PART_MaximizeButton.Visibility = Visibility.Visible;
                this.PART_RestoreButton.Visibility = Visibility.Hidden;
                this.close_in_corner.Width = 16;
            }
        }

        /// <summary>
        /// HwndSource.FromHwnd can return null, in which case no hook is added and WM_GETMINMAXINFO
        /// keeps its default handling.
        /// </summary>
        private void StyleWindow_SourceInitialized(object sender, System.EventArgs e)
        {
            System.IntPtr handle = (new System.Windows.Interop.WindowInteropHelper(this)).Handle;
            System.Windows.Interop.HwndSource source = System.Windows.Interop.HwndSource.FromHwnd(handle);
            if (source != null)
            {
                source.AddHook(new System.Windows.Interop.HwndSourceHook(WindowProc));
            }
        }

        /// <summary>
        /// Only WM_GETMINMAXINFO is marked handled; every other message leaves handled false, so
        /// the returned 0 is ignored and the message continues to normal processing.
        /// </summary>
        private System.IntPtr WindowProc(
              System.IntPtr hwnd,
              int msg,
              System.IntPtr wParam,
              System.IntPtr lParam,
              ref bool handled)
        {
            switch (msg)
            {
                case Win32.WM_GETMINMAXINFO:
                    WmGetMinMaxInfo(hwnd, lParam);
                    handled = true;
                    break;
            }
            return (System.IntPtr)0;
        }

        /// <summary>
        /// Reads the MINMAXINFO the system passed in lParam, overrides the maximized position and
        /// size and the minimum tracking size, then writes it back to the same memory.
        /// </summary>
        private void WmGetMinMaxInfo(System.IntPtr hwnd, System.IntPtr lParam)
        {
            Win32.MINMAXINFO mmi = (Win32.MINMAXINFO)System.Runtime.InteropServices.Marshal.PtrToStructure(lParam, typeof(Win32.MINMAXINFO));

            // Adjust the maximized size and position to fit the work area of the correct monitor
            System.IntPtr currentScreen = Win32.MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
            // If no monitor handle comes back, the structure is written back unchanged.
            if (currentScreen != System.IntPtr.Zero)
            {
                Win32.MONITORINFO monitorInfo = new Win32.MONITORINFO();

                Win32.GetMonitorInfo(currentScreen, monitorInfo);
                Win32.RECT rcWorkArea = monitorInfo.rcWork;
                Win32.RECT rcMonitorArea = monitorInfo.rcMonitor;
                // Max position is relative to the monitor: with the monitor at (0,0) and a
                // 40-pixel taskbar on top, rcWork.Top is 40, so y becomes 40.
                mmi.ptMaxPosition.x = System.Math.Abs(rcWorkArea.Left - rcMonitorArea.Left);
                mmi.ptMaxPosition.y = System.Math.Abs(rcWorkArea.Top - rcMonitorArea.Top);
                // Max size is the work area, e.g. a 1920x1080 monitor with a 40-pixel bottom
                // taskbar gives 1920x1040, so a maximized window stops at the taskbar.
                mmi.ptMaxSize.x = System.Math.Abs(rcWorkArea.Right - rcWorkArea.Left);
                mmi.ptMaxSize.y = System.Math.Abs(rcWorkArea.Bottom - rcWorkArea.Top);

                // MinWidth and MinHeight are truncated to int and replace the system's minimum
                // tracking size only when they are larger.
                mmi.ptMinTrackSize.x = System.Math.Max((int)MinWidth, mmi.ptMinTrackSize.x);
                mmi.ptMinTrackSize.y = System.Math.Max((int)MinHeight, mmi.ptMinTrackSize.y);
            }

            // Copies the edited struct back into lParam; the true argument lets the marshaler free
            // old contents before overwriting.
            System.Runtime.InteropServices.Marshal.StructureToPtr(mmi, lParam, true);
        }

        private void Min_button_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Shutdown ends the whole application, not only this window.
        /// </summary>
        private void close_button_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// A single click on this corner shuts down the application.
        /// </summary>
        private void close_in_corner_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
            {
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Only a double-click closes from the left corner, so a single click there does nothing.
        /// </summary>
        private void close_in_left_corner_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// The check comes before the addition, so 3.95 still becomes 4.05 here; each single click
        /// adds 0.1.
        /// </summary>
        private void Plus_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
            {
                if (zoom.Value < 4)
                {
                    zoom.Value = zoom.Value + 0.1;
                }
            }
        }

        /// <summary>
        /// Mirror of the plus step: the check precedes the subtraction, so 0.55 becomes 0.45, below
        /// the 0.50 limit.
        /// </summary>
        private void Minus_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
            {
                if (zoom.Value > 0.50)
                {
                    zoom.Value = zoom.Value - 0.1;
                }
            }
        }

        /// <summary>
        /// Sends feedback for the current topic; when csSettings.FileFound is false the topic ID
        /// gets a "_404" suffix, so the two cases send different IDs.
        /// </summary>
        private void btnFeedback_Click(object sender, RoutedEventArgs e)
        {
            if (csSettings.FileFound == false)
            {
                SFSettings.loadHPCustomerFeedback(csSettings.CustomerFeedbackType.Application, csSettings.CustomerFeedbackLaunchPoint.Viewer, ((String)Application.Current.Properties["topicID"]) + "_404");
            }
            else
            {
                SFSettings.loadHPCustomerFeedback(csSettings.CustomerFeedbackType.Application, csSettings.CustomerFeedbackLaunchPoint.Viewer, (String)Application.Current.Properties["topicID"]);
            }
        }

        /// <summary>
        /// Prints MAMLContent scaled onto one landscape page; each change made to the live element
        /// before PrintVisual is undone afterwards, so setup and restore steps must stay matched.
        /// </summary>
        private void btnPrint_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Configure print settings
            PrintDialog pd = new PrintDialog();

            // ShowDialog is never called, so the dialog's default print queue is used;
            // capabilities are read for this landscape ticket so the imageable area has landscape
            // dimensions.
            pd.PrintTicket.PageOrientation = PageOrientation.Landscape;
            // Taking the smaller of the two ratios below fits the whole content on the page:
            // imageable 1000x700 and content 800x1000 give min(1.25, 0.7) = 0.7.
            PrintCapabilities capabilities = pd.PrintQueue.GetPrintCapabilities(pd.PrintTicket);

            // Get scale of the print wrt to screen of MAMLContent
            double scale = Math.Min(capabilities.PageImageableArea.ExtentWidth / this.MAMLContent.ActualWidth,
                                  capabilities.PageImageableArea.ExtentHeight / this.MAMLContent.ActualHeight);

            // Save Current state
            System.Windows.Media.Transform currentTransform = MAMLContent.LayoutTransform;
            // The size is captured before the scale transform so the original layout can be
            // restored by Measure/Arrange at the end.
            Size currentSize = new Size(MAMLContent.ActualWidth, MAMLContent.ActualHeight);

            // Update the layout of the visual tree
            MAMLContent.LayoutTransform = new System.Windows.Media.ScaleTransform(scale, scale);
            Size sz = new Size(capabilities.PageImageableArea.ExtentWidth, capabilities.PageImageableArea.ExtentHeight);

            // Measuring and arranging at the imageable origin lays out the scaled element for the
            // page before it goes to PrintVisual.
            MAMLContent.Measure(sz);
            MAMLContent.Arrange(new Rect(new Point(capabilities.PageImageableArea.OriginWidth, capabilities.PageImageableArea.OriginHeight), sz));

            // Create placeholder for page beak
            MAMLPara pgBreak = new MAMLPara();
            // An empty Run gives the spacer paragraph no visible text.
            pgBreak.paraText.Inlines.Add(new Run(""));
            MAMLContent.Children.Insert(0, pgBreak);

            // Create title to print
            MAMLPara title = new MAMLPara();
            // The same ucAppName text also names the print job below.
            title.paraText.Inlines.Add(new Bold(new Run((String)ucAppName.Content)));
            title.paraText.TextAlignment = System.Windows.TextAlignment.Center;
            title.paraText.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            // Both inserts go to index 0, so the printed order is title, spacer, then the original
            // content.
            MAMLContent.Children.Insert(0, title);

            // Convert text to black
            makeTextBlack(MAMLContent);

            // Print visual of the MAMLContent with the visual tree
            pd.PrintVisual(MAMLContent, (String)ucAppName.Content);

            // Sleep for 1 sec till the print happens actually  
            System.Threading.Thread.Sleep(1000);

            // Revert to original state of UIElement
            MAMLContent.Children.Remove(title);
            MAMLContent.Children.Remove(pgBreak);
            // Puts the screen styles back on every MAMLPara that makeTextBlack restyled.
            returnText(MAMLContent);
            // Restores the saved transform, then re-lays out at the saved size from (0,0) to undo
            // the page-origin arrange.
            MAMLContent.LayoutTransform = currentTransform;
            MAMLContent.Measure(currentSize);
            MAMLContent.Arrange(new Rect(new Point(0, 0), currentSize));
        }


        /// <summary>
        /// Walks StackPanel children, MAMLAccordion answers and MAMLTable grids recursively and
        /// restyles each MAMLPara; any other element is neither restyled nor descended into.
        /// FindResource throws if printLink or printText is not found.
        /// </summary>
        private void makeTextBlack(UIElement e)
        {
            // Text color to Black 
            if (e is StackPanel) // The UI tree is held inside a StackPanel
            {
                foreach (UIElement c in ((StackPanel)e).Children)
                {
                    makeTextBlack(c);
                }
            }
            else if (e is MAMLAccordion)
            {
                foreach (UIElement o in ((MAMLAccordion)e).MAMLAnswer.Children)
                {
                    this.makeTextBlack(o);
                }
            }
            else if (e is MAMLTable)
            {
                foreach (UIElement o in ((MAMLTable)e).MAMLGrid.Children)
                {
                    this.makeTextBlack(o);
                }
            }
            else if (e is MAMLPara)
            {
                // Convert each line to print (black link, makeTextBlack)
                foreach (Inline i in ((MAMLPara)e).paraText.Inlines)
                {
                    // Only top-level inlines are checked, so a Hyperlink nested inside another
                    // inline keeps its screen style.
                    if (i is Hyperlink)
                    {
                        ((Hyperlink)i).Style = (Style)FindResource("printLink");
                    }
                }
                ((MAMLPara)e).paraText.Style = (Style)FindResource("printText");
            }
        }


        /// <summary>
        /// Inverse of makeTextBlack over the same element types; a type added to one walker must be
        /// added to the other, or printing leaves it in print styles.
        /// </summary>
        private void returnText(UIElement e)
        {
            // Restore the screen text styles
            if (e is StackPanel) // The UI tree is held inside a StackPanel
            {
                foreach (UIElement c in ((StackPanel)e).Children)
                {
                    returnText(c);
                }
            }
            else if (e is MAMLAccordion)
            {
                foreach (UIElement o in ((MAMLAccordion)e).MAMLAnswer.Children)
                {
                    this.returnText(o);
                }
            }
            else if (e is MAMLTable)
            {
                foreach (UIElement o in ((MAMLTable)e).MAMLGrid.Children)
                {
                    this.returnText(o);
                }
            }
            else if (e is MAMLPara)
            {
                // Convert each line back to screen styles (body link, body text)
                foreach (Inline i in ((MAMLPara)e).paraText.Inlines)
                {
                    // bodyLink is looked up from this window outward, while bodyText below comes
                    // straight from application resources.
                    if (i is Hyperlink)
                    {
                        ((Hyperlink)i).Style = (Style)FindResource("bodyLink");
                    }
                }
                ((MAMLPara)e).paraText.Style = (System.Windows.Style)Application.Current.FindResource("bodyText");
            }
        }

        /// <summary>
        /// Goes back by taking the last MamlParser entry in contentList: the app-wide xmlDoc and
        /// topicID switch to it, its document is re-parsed into this window, and the entry is
        /// removed.
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Needs contentList to be non-empty; the button is hidden below once the last entry is
            // taken.
            MamlParser lastContent = MamlParser.contentList.ElementAt(MamlParser.contentList.Count - 1);
            Application.Current.Properties["xmlDoc"] = lastContent.xmlDoc;
            Application.Current.Properties["topicID"] = lastContent._topicID;
            lastContent.parseMAML(-1, this, lastContent.xmlDoc.DocumentElement);
            MamlParser.contentList.Remove(lastContent);

            if (MamlParser.contentList.Count == 0)
            {
                this.btnBack.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Expands only accordions that are direct children of MAMLContent, so nested accordions
        /// keep their state, then swaps which of the two links is visible.
        /// </summary>
        private void lnkExpand_Click(object sender, RoutedEventArgs e)
        {
            foreach (UIElement o in this.MAMLContent.Children)
            {
                if (o is MAMLAccordion)
                {
                    ((MAMLAccordion)o).MAMLExpander.IsExpanded = true;
                }
            }
            lnkExpand.Visibility = Visibility.Hidden;
            lnkCollapse.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Collapse counterpart of lnkExpand_Click, with the same direct-children limit.
        /// </summary>
        private void lnkCollapse_Click(object sender, RoutedEventArgs e)
        {
            foreach (UIElement o in this.MAMLContent.Children)
            {
                if (o is MAMLAccordion)
                {
                    ((MAMLAccordion)o).MAMLExpander.IsExpanded = false;
                }
            }
            lnkExpand.Visibility = Visibility.Visible;
            lnkCollapse.Visibility = Visibility.Hidden;
        }
    }
}
