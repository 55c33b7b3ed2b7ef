/*
 * Draws a notification badge on the app's taskbar button and tray icon, and builds taskbar
 * thumbnail buttons that start listening on the desktop or microphone device. Setting
 * NotificationAmount or DisableThumbIcons calls UpdateTaskbarNotification, which first moves onto
 * the UI thread if needed. It then replaces the main window's TaskbarItemInfo and redraws the tray
 * logo with a red dot when the count is positive. Drawing failures are caught and ignored, so each
 * update applies whichever parts succeed.
 */
using HugeIconsWPF;
using JadShazamAPI.Components.Enums;
using Lepo.i18n;
using ELRIBEX.Components;
using ELRIBEX.Components.Helpers;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shell;
using System.Windows.Threading;
using Wpf.Ui.Appearance;

namespace ELRIBEX.New
{
    public static class TaskbarNotification
    {
        private static MainWindowNew Main => MainWindow.Instance;

        private static bool disableThumbIcons;
        public static bool DisableThumbIcons
        {
            get => disableThumbIcons;
            set
            {
                // Changing the flag rebuilds the thumb buttons, which read it at creation time to
                // set their enabled and interactive state.
                disableThumbIcons = value;
                UpdateTaskbarNotification(true, false);
            }
        }



        private static int notificationAmount = 0;

        public static int NotificationAmount
        {
            get => notificationAmount;
            set
            {
                // Negative counts are clamped, so setting -3 stores 0 and removes the badge.
                if (value < 0)
                    value = 0;
                notificationAmount = value;
                UpdateTaskbarNotification(true, true);
            }
        }
        
        

        public static void UpdateTaskbarNotification(bool UpdateTaskbar, bool UpdateTray) => UpdateTaskbarNotification(NotificationAmount, UpdateTaskbar, UpdateTray);
        public static void UpdateTaskbarNotification(int notificationNumber, bool UpdateTaskbar, bool UpdateTray)
        {
            bool otherThreadInvoked = false;
            try
            {
                // Off the UI thread, the same call is re-run synchronously through the dispatcher.
                // It returns true only when that nested run finished without throwing, and then
                // this call stops at the check below.
                if (!Application.Current.Dispatcher.CheckAccess())
                {
                    otherThreadInvoked = Application.Current.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            UpdateTaskbarNotification(notificationNumber, UpdateTaskbar, UpdateTray);
                            return true;
                        }
                        catch (Exception ex)
                        {
                            return false;
                        }
                    });
                }
            }
            catch (Exception ex1) 
            {
            }
            if(otherThreadInvoked)
                return;

            UpdateTaskBar(notificationNumber);
            UpdateTrayIcon(notificationNumber);
        }

        private static void UpdateTrayIcon(int notificationNumber)
        {
            try
            {
                // The tray icon is only redrawn while the main window reports it is in tray mode.
                if(Main.IsTray())
                    Main.notifyIcon.IconSource = CreateNotifyIcon(notificationNumber);
            }
            catch (Exception ex)
            {
                
            }
        }

        private static DrawingImage CreateNotificationOverlay(int number)
        {
            if (number <= 0)
                return null;

            // The size is used as the circle's radius, so centred at (25, 25) the circle fills a
            // 50 by 50 area, and the text is centred on the same point.
            double size = 25;
            double fontSize = size + 10;
            
            DrawingGroup drawingGroup = new DrawingGroup();

            // Counts above nine collapse to the label "+9", so 12 shows as +9 while 7 shows as 7.
            string text = number > 9 ? "+9" : number.ToString();

            var backgroundTransparent = new GeometryDrawing(Brushes.Transparent, null, new RectangleGeometry(new Rect(0, 0, 1, 1)));
            drawingGroup.Children.Add(backgroundTransparent);

            // Add background circle
            var backgroundColor = Main.FindResource("AccentTextFillColorSecondaryBrush") as Brush;
            drawingGroup.Children.Add(new GeometryDrawing(backgroundColor, null, new EllipseGeometry(new Point(size, size), size, size)));

            // Add text
            var formattedText = new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial"), fontSize, Brushes.White);
            // Offsets by half the measured width and height to centre the text box on the circle.
            // For text 20 wide and 40 high, it starts at (15, 5).
            double textX = size - (formattedText.WidthIncludingTrailingWhitespace / 2);
            double textY = size - (formattedText.Height / 2);

            // FindResource throws if a key is missing, and the caller's try block absorbs that.
            var textColor = Main.FindResource("TextOnAccentFillColorPrimaryBrush") as Brush;
            drawingGroup.Children.Add(new GeometryDrawing(textColor, null, formattedText.BuildGeometry(new Point(textX, textY))));


            return new DrawingImage(drawingGroup);
        }

        private static void UpdateTaskBar(int notificationNumber)
        {
            // A new TaskbarItemInfo is built on every update and assigned whole, replacing the
            // previous overlay and buttons. Each step has its own try block so one failing step
            // does not stop the others.
            TaskbarItemInfo taskbarItemInfo = new TaskbarItemInfo();
            try
            {
                // Create overlay image with number
                var overlayImage = CreateNotificationOverlay(notificationNumber);
                taskbarItemInfo.Overlay = overlayImage;
            }
            catch (Exception ex)
            {

            }
            try
            {
                // Create thumb buttons
                taskbarItemInfo.ThumbButtonInfos = CreateThumbIcons();
            }
            catch(Exception ex)
            {

            }
            try
            {
                Application.Current.MainWindow.TaskbarItemInfo = taskbarItemInfo;
            }
            catch (Exception ex)
            {

            }
        }

        static ImageSource? defaultIcon;
        private static ImageSource? CreateNotifyIcon(int notificationNumber)
        {
            // The logo is loaded once and cached. If loading yields null, it stays null and is
            // retried on the next call.
            if (defaultIcon == null)
            {
                defaultIcon = BitmapGetter.FromResource("Images/Logo/MRA_Logo_250x.png");
            }
            if (defaultIcon == null)
                return null;

            // A zero or negative count returns null rather than the plain logo, so the tray icon's
            // source is set to null.
            if(notificationNumber <= 0)
                return null;

            double notifyCircleRadius = 3.6;

            // Create a new DrawingGroup
            DrawingGroup drawingGroup = new DrawingGroup();

            // Add the image drawing
            var imageDrawing = new ImageDrawing
            {
                ImageSource = defaultIcon,
                Rect = new Rect(0, 0, defaultIcon.Width, defaultIcon.Height)
            };
            drawingGroup.Children.Add(imageDrawing);

            // Add the red circle
            double circleCenterX = defaultIcon.Width - notifyCircleRadius - 0.5;
            double circleCenterY = notifyCircleRadius - 0.1;

            var geometryDrawing = new GeometryDrawing(
                Brushes.Red, null, new EllipseGeometry(new Point(circleCenterX, circleCenterY), notifyCircleRadius, notifyCircleRadius));
            drawingGroup.Children.Add(geometryDrawing);

            // Create a DrawingVisual to render the drawing group
            var drawingVisual = new DrawingVisual();
            using (var drawingContext = drawingVisual.RenderOpen())
            {
                drawingContext.DrawDrawing(drawingGroup);
            }

            // Create a RenderTargetBitmap and render the drawing visual to it
            var renderBitmap = new RenderTargetBitmap(
                (int)defaultIcon.Width, (int)defaultIcon.Height, 96, 96, PixelFormats.Pbgra32);
            renderBitmap.Render(drawingVisual);

            // Return the BitmapFrame created from the RenderTargetBitmap
            return BitmapFrame.Create(renderBitmap);
        }



        private static ThumbButtonInfoCollection CreateThumbIcons()
        {
            // Each click runs on the main window's dispatcher, shows the window, then starts
            // listening on the given device type.
            Action FocusListen(DeviceType deviceType)
            {
                return () =>
                {
                    Main.Dispatcher.Invoke(() =>
                    {
                        Main.WindowVisibility(true);
                        ListenAction(deviceType).Invoke();
                    });
                };
            }

            var size = 15;

            ImageSource CreateIcon(HugeIconSymbol symbol)
            {
                // The glyph colour comes from the cached system theme: black for dark and white
                // otherwise. The size-14 glyph is rendered onto a 15 by 15 transparent image at 96
                // DPI.
                return new HugeIcon(symbol, 14)
                {
                    Height = size,
                    Width = size,
                    Foreground = SystemThemeManager.GetCachedSystemTheme() == SystemTheme.Dark ? Brushes.Black : Brushes.White
                }.ToImageSource(Brushes.Transparent, size, size, 96);

            }

            ThumbButtonInfo CreateButton(string description, HugeIconSymbol icon, Action OnClick)
            {
                
                var buttonInfo = new ThumbButtonInfo
                {
                    Description = description,
                    Visibility = Visibility.Visible,
                    ImageSource = CreateIcon(icon),
                    IsEnabled = !DisableThumbIcons,
                    IsInteractive = !DisableThumbIcons
                };

                buttonInfo.Click += (s, e) => OnClick?.Invoke();
                return buttonInfo;
            }

            // Refreshes the cached theme before any icon is created, since CreateIcon reads only
            // the cached value.
            SystemThemeManager.UpdateSystemThemeCache();

            // The desktop button takes the icon DesktopAudioViewModal currently resolves at build
            // time, so a later device change shows only after the next rebuild.
            var audio = CreateButton(Translator.String("listen.desktop"), DesktopAudioViewModal.Instance.AudioIcon, FocusListen(DeviceType.Desktop));
            var microphone = CreateButton(Translator.String("listen.microphone"), HugeIconSymbol.Mic01Icon, FocusListen(DeviceType.Microphone));

            // The microphone button is added first, so it precedes the desktop button in the
            // collection.
            ThumbButtonInfoCollection collection = new ThumbButtonInfoCollection();
            collection.Add(microphone);
            collection.Add(audio);

            return collection;
        }



        internal static Action ListenAction(DeviceType deviceType)
        {
            return () =>
            {
                ListenerNew.Listen(deviceType);
            };
        }




    }
}
