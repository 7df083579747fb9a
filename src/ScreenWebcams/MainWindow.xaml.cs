/*
 * Drives a screen-and-webcam recording through static SDK calls, with this window serving as both
 * layout editor and control panel. OnLoaded initializes the SDK, numbers the four preview boxes as
 * layout blocks 0 to 3, and restores the saved webcam side; OnClosed stops recording, saves
 * settings and uninitializes, in that order. Mouse handlers on the overlay borders drag the webcam
 * group to a side of the main box or remove a box, and each layout change ends in AdjustBoxGroup,
 * which resizes the boxes and sends each block's webcam position and size to the SDK. Most SDK
 * calls run under a layout context that is switched and then restored, and a half-second timer
 * polls the recording state between Start and Stop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.Win32;
using GalvaDor;

namespace ScreenWebcams
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Registry key under the current user where the SDK loads settings at startup and saves
        /// them on close.
        /// </summary>
        private const string subKey = "SOFTWARE\\GalvaDor\\ScreenWebcams";
        private const string getSourceCode = "https://www.galvador.example/screen-recorder-sdk/get-screen-webcams.html";
        private const string reportBugs = "https://www.galvador.example/contact.html";

        /// <summary>
        /// Predefined current-user registry root handle, passed with subKey to the settings load
        /// and save calls.
        /// </summary>
        private static readonly IntPtr HKEY_CURRENT_USER = new IntPtr(unchecked((int)0x80000001));

        /// <summary>
        /// True only between a left press on a webcam box and the next left or right button
        /// release; MouseMove ignores the mouse otherwise.
        /// </summary>
        private bool isDragging;
        /// <summary>
        /// Size of the main box taken once in OnLoaded, before any layout code resizes it.
        /// AdjustBoxGroup always fits the video into this size, not into the box's current size.
        /// </summary>
        private Size sizeView;
        /// <summary>
        /// Parallel to overlays: the same index names the same box, with index 0 as the main box
        /// and 1 onward as webcam boxes. Both lists shrink together when a box is removed, so
        /// indices shift but each preview keeps its block number.
        /// </summary>
        private List<Preview.PreviewHost> previews;
        private List<Border> overlays;
        /// <summary>
        /// Polls the SDK every half second while recording; it is started only after a successful
        /// start and is stopped before any stop.
        /// </summary>
        private DispatcherTimer timerREC = new DispatcherTimer();

        public MainWindow()
        {
            InitializeComponent();

            // The main box gets only the press handler, so it can be double-clicked for settings
            // but is never dragged or removed.
            Box0_Overlay.MouseLeftButtonDown += BoxOverlay_MouseLeftButtonDown;

            Box1_Overlay.MouseLeftButtonDown += BoxOverlay_MouseLeftButtonDown;
            Box1_Overlay.MouseMove += BoxOverlay_MouseMove;
            Box1_Overlay.MouseLeftButtonUp += BoxOverlay_MouseLeftButtonUp;
            Box1_Overlay.MouseRightButtonUp += BoxOverlay_MouseRightButtonUp;

            Box2_Overlay.MouseLeftButtonDown += BoxOverlay_MouseLeftButtonDown;
            Box2_Overlay.MouseMove += BoxOverlay_MouseMove;
            Box2_Overlay.MouseLeftButtonUp += BoxOverlay_MouseLeftButtonUp;
            Box2_Overlay.MouseRightButtonUp += BoxOverlay_MouseRightButtonUp;

            Box3_Overlay.MouseLeftButtonDown += BoxOverlay_MouseLeftButtonDown;
            Box3_Overlay.MouseMove += BoxOverlay_MouseMove;
            Box3_Overlay.MouseLeftButtonUp += BoxOverlay_MouseLeftButtonUp;
            Box3_Overlay.MouseRightButtonUp += BoxOverlay_MouseRightButtonUp;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            sizeView.Width = Box0.ActualWidth;
            sizeView.Height = Box0.ActualHeight;

            previews = new List<Preview.PreviewHost> { Box0, Box1, Box2, Box3 };
            overlays = new List<Border> { Box0_Overlay, Box1_Overlay, Box2_Overlay, Box3_Overlay };

            // Block numbers follow the original positions (main 0, webcams 1 to 3) and stay with
            // each box after removals, so its SDK settings follow it.
            for (int i = 0; i < previews.Count; i++)
            {
                previews[i].block = i;
            }

            // The log is written next to the executable, with the same name and a .txt extension;
            // ShowResult opens it when a recording fails.
            SDK.ScnLib_SetLogPathW(Path.ChangeExtension(Process.GetCurrentProcess().MainModule.FileName, ".txt"), true);
            SDK.ScnLib_InitializeW("");
            SDK.ScnLib_LoadSettingsW(HKEY_CURRENT_USER, subKey);

            // The screen block previews the video in the main box.
            SDK.ScnLib_SetLayoutContext(0);
            // Block 0's path is kept here so the global context can adopt it below.
            StringBuilder defaultPath = new StringBuilder(260);
            SDK.ScnLib_GetVideoPathW(defaultPath, false);
            SDK.ScnLib_PreviewVideo(true, Box0.Handle, false, 0u);

            // The global context takes over the output path if it has none yet.
            SDK.ScnLib_SetLayoutContext(-1);
            StringBuilder globalPath = new StringBuilder(260);
            SDK.ScnLib_GetVideoPathW(globalPath, false);
            if (globalPath.ToString() == "")
            {
                SDK.ScnLib_SetLayoutContext(0);
                SDK.ScnLib_SetVideoPathW("");
                SDK.ScnLib_SetLayoutContext(-1);
                SDK.ScnLib_SetVideoPathW(defaultPath.ToString());
            }

            SDK.ScnLib_ShowCaptureRegionFrame(true);

            // Block 2's saved webcam position decides which side the webcam group starts on.
            int position = 0;
            int marginX = 0;
            int marginY = 0;
            SDK.ScnLib_SetLayoutContext(2);
            SDK.ScnLib_GetWebcamPosition(ref position, ref marginX, ref marginY);
            SDK.ScnLib_SetLayoutContext(-1);

            // Position 7 leads to the left layout, 3 to the right, 1 to the top and 5 to the
            // bottom; any other value falls back to the right.
            if (position == 7)
            {
                MoveBoxGroupToLeft();
            }
            else if (position == 3)
            {
                MoveBoxGroupToRight();
            }
            else if (position == 1)
            {
                MoveBoxGroupToTop();
            }
            else if (position == 5)
            {
                MoveBoxGroupToBottom();
            }
            else
            {
                MoveBoxGroupToRight();
            }

            // The timer is only wired here; StartRecording starts it.
            timerREC.Tick += OnTimerREC;
            timerREC.Interval = TimeSpan.FromSeconds(0.5);

            UpdateUI();
        }

        /// <summary>
        /// The timer stops first so no tick reacts to the stop, recording stops before settings are
        /// saved, and uninitialize comes last.
        /// </summary>
        private void OnClosed(object sender, EventArgs e)
        {
            timerREC.Stop();
            SDK.ScnLib_StopRecording();
            SDK.ScnLib_SaveSettingsW(HKEY_CURRENT_USER, subKey);
            SDK.ScnLib_Uninitialize();
        }

        /// <summary>
        /// While the SDK reports recording, this copies the elapsed time into the label; otherwise
        /// it treats the recording as ended and opens the log rather than the video.
        /// </summary>
        private void OnTimerREC(object sender, EventArgs e)
        {
            if (SDK.ScnLib_IsRecording())
            {
                StringBuilder recTime = new StringBuilder(11);
                SDK.ScnLib_GetRecTimeW(recTime);
                RecTime.Content = recTime.ToString();
                return;
            }

            // The recording stopped on its own.
            StopRecording(false);
            UpdateUI();
        }

        /// <summary>
        /// All shown state is reread from the SDK rather than kept in fields, so this can follow
        /// any action. The path query passes true only while recording, and SetResourceReference
        /// keeps labels bound to the named resource strings, as the XAML's DynamicResource does.
        /// </summary>
        private void UpdateUI()
        {
            SaveTo.IsEnabled = !SDK.ScnLib_IsRecording();

            StringBuilder videoPath = new StringBuilder(260);
            SDK.ScnLib_GetVideoPathW(videoPath, SDK.ScnLib_IsRecording());
            OutputFolder.Text = videoPath.ToString();

            if (SDK.ScnLib_IsRecording())
                StartStop.SetResourceReference(ContentControl.ContentProperty, "StopStr");
            else
                StartStop.SetResourceReference(ContentControl.ContentProperty, "StartStr");

            if (SDK.ScnLib_IsPaused())
                PauseResume.SetResourceReference(ContentControl.ContentProperty, "ResumeStr");
            else
                PauseResume.SetResourceReference(ContentControl.ContentProperty, "PauseStr");

            // Pause is usable only during a recording, the opposite of Save To.
            PauseResume.IsEnabled = SDK.ScnLib_IsRecording();
        }

        /// <summary>
        /// Opens the SDK settings dialog for one block, owned by the main window, under that
        /// block's context. It then restores the context that SetLayoutContext returned and reruns
        /// AdjustBoxGroup so the boxes and webcam previews match the settings as they now stand.
        /// </summary>
        private void ConfigureBlock(int block)
        {
            IntPtr owner = new WindowInteropHelper(Application.Current.MainWindow).Handle;
            int previousContext = SDK.ScnLib_SetLayoutContext(block);
            SDK.ScnLib_ConfigureSettings(owner);
            SDK.ScnLib_SetLayoutContext(previousContext);
            AdjustBoxGroup();
        }

        /// <summary>
        /// Compares the selected webcam device of every pair of contexts from -1 (global) to 3, six
        /// pairs in all. It returns a warning for the first pair sharing a device, or an empty
        /// string if none do. A negative index never matches, so if only blocks 1 and 3 select
        /// device 0, the pairs up to (1,2) pass and (1,3) returns the warning.
        /// </summary>
        private string CheckWebcams()
        {
            // The context in effect on entry is restored on both exits.
            int previousContext = SDK.ScnLib_GetLayoutContext();

            for (int first = -1; first < 3; first++)
            {
                for (int second = first + 1; second <= 3; second++)
                {
                    SDK.ScnLib_SetLayoutContext(first);
                    int firstDevice = SDK.ScnLib_GetSelectedWebcamDevice();
                    SDK.ScnLib_SetLayoutContext(second);
                    int secondDevice = SDK.ScnLib_GetSelectedWebcamDevice();

                    if (firstDevice >= 0 && secondDevice >= 0 && firstDevice == secondDevice)
                    {
                        SDK.ScnLib_SetLayoutContext(previousContext);
                        return "Block #" + first.ToString() + " and block #" + second.ToString() + " have the same webcam device selected. One of them may not display properly.\n\n Are you sure you want to proceed?";
                    }
                }
            }

            SDK.ScnLib_SetLayoutContext(previousContext);
            return "";
        }

        /// <summary>
        /// Opens Explorer on the folder of the given path, or does nothing if that folder does not
        /// exist.
        /// </summary>
        private static void BrowseOutputFolder(string videoPath)
        {
            // Angle brackets are stripped first, since Path.GetDirectoryName on .NET Framework
            // rejects them as invalid path characters.
            videoPath = videoPath.Replace("<", "");
            videoPath = videoPath.Replace(">", "");

            string folder = Path.GetDirectoryName(videoPath);
            if (Directory.Exists(folder))
            {
                // The folder is quoted so a path with spaces reaches Explorer as one argument.
                Process.Start("explorer.exe", "\"" + folder + "\"");
            }
        }

        /// <summary>
        /// The text box is pushed into the SDK first so a path typed by hand is used. On failure,
        /// StopRecording(false) opens the log before the error box appears; the wait cursor is
        /// cleared on both paths before UpdateUI.
        /// </summary>
        private void StartRecording()
        {
            SDK.ScnLib_SetVideoPathW(OutputFolder.Text);

            Mouse.OverrideCursor = Cursors.Wait;

            if (SDK.ScnLib_StartRecording())
            {
                timerREC.Start();
            }
            else
            {
                StopRecording(false);
                MessageBox.Show("Failed to start recording!\n\nPlease check the log file for details.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            Mouse.OverrideCursor = null;

            UpdateUI();
        }

        /// <summary>
        /// The timer stops first so a later tick cannot find the recording over and call this again
        /// with false. bSuccessful decides whether ShowResult opens the video or the log.
        /// </summary>
        private void StopRecording(bool bSuccessful)
        {
            timerREC.Stop();

            Mouse.OverrideCursor = Cursors.Wait;
            SDK.ScnLib_StopRecording();
            Mouse.OverrideCursor = null;

            ShowResult(bSuccessful);
            UpdateUI();
        }

        /// <summary>
        /// Opens the folder of the video after a normal stop, or of the log otherwise, then opens
        /// the file itself with its default shell program if it exists. An empty path from the SDK
        /// skips both.
        /// </summary>
        private void ShowResult(bool bSuccessful)
        {
            StringBuilder resultPath = new StringBuilder(260);

            if (bSuccessful)
                SDK.ScnLib_GetVideoPathW(resultPath, true);
            else
                SDK.ScnLib_GetLogPathW(resultPath);

            if (resultPath.ToString() != "")
            {
                BrowseOutputFolder(resultPath.ToString());

                if (File.Exists(resultPath.ToString()))
                {
                    Process process = new Process();
                    process.StartInfo.CreateNoWindow = false;
                    process.StartInfo.UseShellExecute = true;
                    process.StartInfo.FileName = resultPath.ToString();
                    process.StartInfo.Verb = "open";
                    process.Start();
                    // Close frees this Process object's resources; the opened program keeps
                    // running.
                    process.Close();
                }
            }
        }

        /// <summary>
        /// Maps a clicked overlay to its index in overlays, which is also its index in previews;
        /// anything that is not a listed Border gives -1.
        /// </summary>
        private int GetBoxIndex(object sender)
        {
            Border overlay = sender as Border;
            if (overlay != null)
            {
                for (int i = 0; i < overlays.Count; i++)
                {
                    if (overlay == overlays[i])
                        return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// A double click ends any drag and opens settings for the box's block, the main box
        /// included. A single press starts a drag only on a webcam box, index above 0, and captures
        /// the mouse so move and release events keep arriving after the pointer leaves the small
        /// overlay.
        /// </summary>
        private void BoxOverlay_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int index = GetBoxIndex(sender);

            if (e.ClickCount == 2)
            {
                BoxOverlay_MouseLeftButtonUp(sender, e);

                if (index >= 0)
                {
                    ConfigureBlock(previews[index].block);
                    return;
                }
            }
            else if (index > 0)
            {
                isDragging = true;
                Mouse.OverrideCursor = Cursors.SizeAll;
                (sender as Border)?.CaptureMouse();
            }
        }

        /// <summary>
        /// Moves the whole webcam group to the side of the main box the pointer has passed. With
        /// TopGrid at 1280 by 720 and the main box at 640 by 360, x below 320 goes left and above
        /// 960 goes right; only then does y below 180 go top or above 540 go bottom. Inside the
        /// main box nothing changes, and at corners the horizontal tests win.
        /// </summary>
        private void BoxOverlay_MouseMove(object sender, MouseEventArgs e)
        {
            if (isDragging)
            {
                Point point = e.GetPosition(TopGrid);

                if (point.X < (TopGrid.ActualWidth - Box0.ActualWidth) / 2)
                {
                    MoveBoxGroupToLeft();
                    return;
                }

                if (point.X > Box0.ActualWidth + (TopGrid.ActualWidth - Box0.ActualWidth) / 2)
                {
                    MoveBoxGroupToRight();
                    return;
                }

                if (point.Y < (TopGrid.ActualHeight - Box0.ActualHeight) / 2)
                {
                    MoveBoxGroupToTop();
                    return;
                }

                if (point.Y > Box0.ActualHeight + (TopGrid.ActualHeight - Box0.ActualHeight) / 2)
                {
                    MoveBoxGroupToBottom();
                }
            }
        }

        /// <summary>
        /// Does nothing unless a drag is active, which lets the other handlers call it freely.
        /// </summary>
        private void BoxOverlay_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isDragging)
            {
                isDragging = false;
                Mouse.OverrideCursor = null;
                (sender as Border)?.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// A right release during a drag only ends the drag; otherwise it removes the webcam box
        /// under the pointer.
        /// </summary>
        private void BoxOverlay_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isDragging)
            {
                BoxOverlay_MouseLeftButtonUp(sender, e);
                return;
            }

            // A right click removes the webcam box.
            int index = GetBoxIndex(sender);
            if (index > 0)
            {
                // BoxGroup holds only webcam grids, so its child index is one less than the list
                // index.
                BoxGroup.Children.RemoveAt(index - 1);
                // The preview is disposed and dropped from both lists, so later boxes move down
                // one index while keeping their block numbers. The main box, index 0, is never
                // removed.
                previews[index].Dispose();
                previews.RemoveAt(index);
                overlays.RemoveAt(index);
                AdjustBoxGroup();
            }
        }

        /// <summary>
        /// Opens the link constant through the shell so the default browser handles it.
        /// </summary>
        private void GetSourceCode_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(getSourceCode) { UseShellExecute = true });
        }

        private void ReportBugs_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(reportBugs) { UseShellExecute = true });
        }

        /// <summary>
        /// Each MoveBoxGroupTo method sets the orientation and alignment pair that AdjustBoxGroup
        /// reads to pick a branch. Left and right stack vertically and center vertically; top and
        /// bottom stack horizontally and center horizontally, so the horizontal alignment checks
        /// never catch them.
        /// </summary>
        private void MoveBoxGroupToRight()
        {
            BoxGroup.Orientation = Orientation.Vertical;
            BoxGroup.HorizontalAlignment = HorizontalAlignment.Right;
            BoxGroup.VerticalAlignment = VerticalAlignment.Center;
            AdjustBoxGroup();
        }

        private void MoveBoxGroupToLeft()
        {
            BoxGroup.Orientation = Orientation.Vertical;
            BoxGroup.HorizontalAlignment = HorizontalAlignment.Left;
            BoxGroup.VerticalAlignment = VerticalAlignment.Center;
            AdjustBoxGroup();
        }

        private void MoveBoxGroupToTop()
        {
            BoxGroup.Orientation = Orientation.Horizontal;
            BoxGroup.HorizontalAlignment = HorizontalAlignment.Center;
            BoxGroup.VerticalAlignment = VerticalAlignment.Top;
            AdjustBoxGroup();
        }

        private void MoveBoxGroupToBottom()
        {
            BoxGroup.Orientation = Orientation.Horizontal;
            BoxGroup.HorizontalAlignment = HorizontalAlignment.Center;
            BoxGroup.VerticalAlignment = VerticalAlignment.Bottom;
            AdjustBoxGroup();
        }

        /// <summary>
        /// Recomputes the main and webcam box sizes, places BoxGroup against the chosen side of the
        /// main box, and sends each webcam block its position code, margins and size in video
        /// pixels. It works under block 0's context, whose video resolution sets the sizes, and
        /// restores the prior context at the end. With no webcam boxes left, only the webcam-only
        /// preview step runs.
        /// </summary>
        private void AdjustBoxGroup()
        {
            int previousContext = SDK.ScnLib_SetLayoutContext(0);

            if (SDK.ScnLib_IsRecordWebcamOnly())
            {
                SDK.ScnLib_PreviewVideo(true, Box0.Handle, false, 0u);
            }

            int boxCount = BoxGroup.Children.Count;
            if (boxCount > 0)
            {
                int webcamWidth = 0;
                int webcamHeight = 0;
                SDK.ScnLib_GetVideoResolution(ref webcamWidth, ref webcamHeight);

                // Fit the video aspect ratio into the main view.
                double viewWidth = sizeView.Width;
                double viewHeight = sizeView.Height;
                // The relatively wider or taller dimension fills sizeView and the other shrinks.
                // With 640 by 360, a 1920 by 1080 video keeps 640 by 360, 1024 by 768 gives 480 by
                // 360, and 2560 by 1080 gives 640 by 270.
                if ((double)webcamWidth / webcamHeight > sizeView.Width / sizeView.Height)
                    viewHeight = sizeView.Width * webcamHeight / webcamWidth;
                else
                    viewWidth = sizeView.Height * webcamWidth / webcamHeight;

                double boxWidth;
                double boxHeight;
                // A vertical group splits the view height among the boxes and a horizontal one
                // splits the width; the same formulas, in integer math, turn the video resolution
                // into the webcam size for the SDK. For 3 vertical boxes in a 360-high view, each
                // is 120 high and 120*4/3 = 160 wide; from 1080, 1080/3 = 360 and 360*4/3 = 480.
                if (BoxGroup.Orientation == Orientation.Vertical)
                {
                    boxHeight = viewHeight / boxCount;
                    boxWidth = boxHeight * (1 + boxCount) / 3;
                    webcamHeight /= boxCount;
                    webcamWidth = webcamHeight * (1 + boxCount) / 3;
                }
                else
                {
                    // For 3 horizontal boxes over a 640-wide view, each is about 213.3 wide and
                    // 160 high; from 1920 wide, 640 and 640*3/4 = 480.
                    boxWidth = viewWidth / boxCount;
                    boxHeight = boxWidth * boxCount / 4;
                    webcamWidth /= boxCount;
                    webcamHeight = webcamWidth * boxCount / 4;
                }

                // The main box and its overlay take the fitted size, replacing the XAML's 640 by
                // 360.
                Box0.Width = Box0_Overlay.Width = viewWidth;
                Box0.Height = Box0_Overlay.Height = viewHeight;

                Box1.Width = Box2.Width = Box3.Width = boxWidth;
                Box1_Overlay.Width = Box2_Overlay.Width = Box3_Overlay.Width = boxWidth;
                Box1.Height = Box2.Height = Box3.Height = boxHeight;
                Box1_Overlay.Height = Box2_Overlay.Height = Box3_Overlay.Height = boxHeight;

                // The margin puts the group flush against the main box: with TopGrid 1280 wide, a
                // 640-wide view and 160-wide boxes, (1280 - 640) / 2 - 160 = 160.
                if (BoxGroup.HorizontalAlignment == HorizontalAlignment.Left)
                {
                    BoxGroup.Margin = new Thickness((TopGrid.ActualWidth - viewWidth) / 2 - boxWidth, 0, 0, 0);

                    // Position codes are chosen by box count, one row per count (row 0 is unused
                    // because boxCount is at least 1), and box i + 1 takes entry i; two boxes on
                    // the left get 0 and 6.
                    int[][] positions = new int[][] { new int[0], new int[] { 7 }, new int[] { 0, 6 }, new int[] { 0, 7, 6 } };
                    for (int i = 0; i < boxCount; i++)
                    {
                        previews[i + 1].position = positions[boxCount][i];
                        // Left and right layouts use the negative webcam width here; top and
                        // bottom use the negative height as marginY.
                        previews[i + 1].marginX = -webcamWidth;
                        previews[i + 1].marginY = 0;
                    }
                }
                else if (BoxGroup.HorizontalAlignment == HorizontalAlignment.Right)
                {
                    BoxGroup.Margin = new Thickness(0, 0, (TopGrid.ActualWidth - viewWidth) / 2 - boxWidth, 0);

                    int[][] positions = new int[][] { new int[0], new int[] { 3 }, new int[] { 2, 4 }, new int[] { 2, 3, 4 } };
                    for (int i = 0; i < boxCount; i++)
                    {
                        previews[i + 1].position = positions[boxCount][i];
                        previews[i + 1].marginX = -webcamWidth;
                        previews[i + 1].marginY = 0;
                    }
                }
                else if (BoxGroup.VerticalAlignment == VerticalAlignment.Top)
                {
                    BoxGroup.Margin = new Thickness(0, (TopGrid.ActualHeight - viewHeight) / 2 - boxHeight, 0, 0);

                    int[][] positions = new int[][] { new int[0], new int[] { 1 }, new int[] { 0, 2 }, new int[] { 0, 1, 2 } };
                    for (int i = 0; i < boxCount; i++)
                    {
                        previews[i + 1].position = positions[boxCount][i];
                        previews[i + 1].marginX = 0;
                        previews[i + 1].marginY = -webcamHeight;
                    }
                }
                else if (BoxGroup.VerticalAlignment == VerticalAlignment.Bottom)
                {
                    BoxGroup.Margin = new Thickness(0, 0, 0, (TopGrid.ActualHeight - viewHeight) / 2 - boxHeight);

                    int[][] positions = new int[][] { new int[0], new int[] { 5 }, new int[] { 6, 4 }, new int[] { 6, 5, 4 } };
                    for (int i = 0; i < boxCount; i++)
                    {
                        previews[i + 1].position = positions[boxCount][i];
                        previews[i + 1].marginX = 0;
                        previews[i + 1].marginY = -webcamHeight;
                    }
                }

                // Each webcam block is set under its own context, by block number rather than list
                // index. A block with no device selected has its preview turned off.
                for (int i = 1; i < previews.Count; i++)
                {
                    SDK.ScnLib_SetLayoutContext(previews[i].block);

                    if (SDK.ScnLib_GetSelectedWebcamDevice() >= 0)
                        SDK.ScnLib_PreviewWebcam(true, previews[i].Handle, false, 0u);
                    else
                        SDK.ScnLib_PreviewWebcam(false, IntPtr.Zero, false, 0u);

                    SDK.ScnLib_SetWebcamPosition(previews[i].position, previews[i].marginX, previews[i].marginY);
                    SDK.ScnLib_SetWebcamViewSize(webcamWidth, webcamHeight);
                }
            }

            // Restores the context that SetLayoutContext(0) reported on entry.
            SDK.ScnLib_SetLayoutContext(previousContext);
        }

        /// <summary>
        /// Hides the window while the SDK's region or window picker runs and shows it again whether
        /// or not a choice was made. A confirmed choice sets both the region and the window, and
        /// AdjustBoxGroup then refits the boxes to the video resolution the SDK now reports.
        /// </summary>
        private void OnSelectRegionWindow(object sender, RoutedEventArgs e)
        {
            Hide();

            int left = 0;
            int top = 0;
            int right = 0;
            int bottom = 0;
            IntPtr window = IntPtr.Zero;

            if (SDK.ScnLib_SelectCaptureRegionW(ref left, ref top, ref right, ref bottom, ref window, ""))
            {
                SDK.ScnLib_SetCaptureRegion(left, top, right, bottom);
                SDK.ScnLib_SetCaptureWnd(window, true);
            }

            Show();

            AdjustBoxGroup();
        }

        /// <summary>
        /// Only a confirmed dialog changes the SDK path, and UpdateUI then copies it into the text
        /// box.
        /// </summary>
        private void OnSaveTo(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "MP4 videos|*.mp4|FLV videos|*.flv|AVI videos|*.avi";
            dialog.DefaultExt = ".mp4";
            dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
            dialog.Title = "Set Output Video File Path";

            if (dialog.ShowDialog() == true)
            {
                SDK.ScnLib_SetVideoPathW(dialog.FileName);
                UpdateUI();
            }
        }

        /// <summary>
        /// An empty path box does nothing; otherwise the text is treated as a file path and its
        /// folder is opened.
        /// </summary>
        private void OnBrowse(object sender, RoutedEventArgs e)
        {
            if (OutputFolder.Text != "")
            {
                BrowseOutputFolder(OutputFolder.Text);
            }
        }

        /// <summary>
        /// Block -1 is the global context; UpdateUI follows so the path box and labels are reread.
        /// </summary>
        private void OnSettings(object sender, RoutedEventArgs e)
        {
            ConfigureBlock(-1);
            UpdateUI();
        }

        /// <summary>
        /// Before starting, a shared-webcam warning needs an explicit Yes, with No as the default,
        /// and AdjustBoxGroup then sends the current layout. While recording, the same button stops
        /// it as successful, which opens the video.
        /// </summary>
        private void OnStartStop(object sender, RoutedEventArgs e)
        {
            if (!SDK.ScnLib_IsRecording())
            {
                string warning = CheckWebcams();
                if (warning != "" && MessageBox.Show(warning, "Warning", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No) != MessageBoxResult.Yes)
                {
                    return;
                }

                AdjustBoxGroup();
                StartRecording();
                return;
            }

            StopRecording(true);
        }

        /// <summary>
        /// Toggles by the SDK's paused state rather than the button text; UpdateUI then swaps the
        /// label.
        /// </summary>
        private void OnPauseResume(object sender, RoutedEventArgs e)
        {
            if (!SDK.ScnLib_IsPaused())
                SDK.ScnLib_PauseRecording();
            else
                SDK.ScnLib_ResumeRecording();

            UpdateUI();
        }
    }
}
