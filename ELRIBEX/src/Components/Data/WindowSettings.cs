/*
 * Captures a window's position and size as a WindowSetting and later reapplies them, fitting the
 * size and position into the primary display's work area. Create and the Save methods read Left,
 * Top, Width and Height into an integer Location and Size. Apply restores the size first and then
 * the location, so the off-screen check sees the restored size. The values -1, -1 mean nothing was
 * stored, and a static helper also picks the window icon for light or dark mode.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using ELRIBEX.Components.Helpers;

namespace ELRIBEX.Components.Data
{
    public class WindowSettings
    {
        public class WindowSetting
        {
            /// <summary>
            /// Records both size and location, with no null check on window.
            /// </summary>
            public static WindowSetting Create(Window window)
            {
                WindowSetting property = new WindowSetting();
                return property.Save(window);
            }
            public static WindowSetting Create(Window window, bool rememberLocation, bool rememberSize)
            {
                WindowSetting property = new WindowSetting();
                // A null window yields a setting with the -1 defaults, which Apply treats as
                // centered with no stored size.
                if (window == null)
                    return property;
                if (rememberLocation)
                    property.SaveLocation(window);
                if (rememberSize)
                    property.SaveSize(window);
                return property;
            }
            public WindowSetting Save(Window window)
            {
                return SaveSize(window).SaveLocation(window);
            }
            public WindowSetting SaveSize(Window window)
            {
                // Casting truncates fractional device-independent pixels, so 1024.7 becomes 1024.
                this.Size = new System.Drawing.Size((int)window.Width, (int)window.Height);
                return this;
            }
            public WindowSetting SaveLocation(Window window)
            {
                Location = new System.Drawing.Point((int)(window.Left), (int)(window.Top));
                return this;
            }
            /// <summary>
            /// Shared instance that holds the -1 defaults.
            /// </summary>
            public static readonly WindowSetting Default = new WindowSetting();

            /// <summary>
            /// x, y
            /// </summary>
            public System.Drawing.Point Location { get; set; } = new System.Drawing.Point(-1, -1);

            /// <summary>
            /// width, height
            /// </summary>
            public System.Drawing.Size Size { get; set; } = new System.Drawing.Size(-1, -1);
            public WindowSetting() { }

            public void Apply(Window window, bool rememberLocation, bool rememberSize)
            {
                // Returns without touching the window when either stored coordinate equals
                // int.MinValue.
                if (Location.X == int.MinValue || Location.Y == int.MinValue)
                    return;

                if (rememberSize)
                {
                    try
                    {
                        // A stored size is applied only if it meets the window's minimums; the
                        // default -1 never passes, since WPF minimums are not negative.
                        if (Size.Width >= window.MinWidth)
                        {
                            if (Size.Height >= window.MinHeight)
                            {
                                window.Width = Size.Width;
                                window.Height = Size.Height;

                                var screen = SystemParameters.WorkArea;
                                if (!screen.IsEmpty)
                                {
                                    // An oversized window is shrunk to one pixel less than the
                                    // work area, but not below its minimum; with a 1920 by 1040
                                    // work area, 2000 by 1100 becomes 1919 by 1039.
                                    double screenWidth = screen.Width - 1;
                                    double screenHeight = screen.Height - 1;
                                    if (window.Width > screen.Width)
                                    {
                                        window.Width = screenWidth > window.MinWidth
                                            ? screenWidth
                                            : window.MinWidth;
                                    }

                                    if (window.Height > screen.Height)
                                    {
                                        window.Height = screenHeight > window.MinHeight
                                            ? screenHeight
                                            : window.MinHeight;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }


                if (!rememberLocation)
                {
                    window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    return;
                }
                // The pair -1, -1 is the unset marker, so such a setting opens centered.
                if (Location.X == -1 && Location.Y == -1)
                {
                    window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    return;
                }

                double x = Location.X;
                double y = Location.Y;
                window.WindowStartupLocation = WindowStartupLocation.Manual;

                try
                {
                    // Take a work area of 0, 0, 1920, 1040 and an 800 by 600 window at 1500, 700,
                    // which overflows. Its bottom at 1300 moves y up by 260 to 440, and its right
                    // edge at 2300 shrinks the width by 380 to 420, leaving the window at 1500,
                    // 440.
                    if (IsOutsideVirtualScreen(x, y, window.Width, window.Height))
                    {
                        // Clamp the x and y position so the window doesn't open outside of the visible screen.
                        x = Math.Max(SystemParameters.WorkArea.Left, x);
                        y = Math.Max(SystemParameters.WorkArea.Top, y);


                        var bottom = y + window.Height;
                        var bottomDifference = bottom - SystemParameters.WorkArea.Height;
                        if (bottom >= SystemParameters.WorkArea.Height)
                            y = y - bottomDifference;

                        var rigth = x + window.Width;
                        if (rigth >= SystemParameters.WorkArea.Width)
                        {
                            var rightSide = x + window.Width;
                            window.Width = window.Width - (rightSide - SystemParameters.WorkArea.Width);
                        }

                        // When lifting the window pushed y above zero, y is pinned at zero and the
                        // height is cut by the same overflow.
                        if (y < 0)
                        {
                            y = 0;
                            if (bottom >= SystemParameters.WorkArea.Height)
                            {
                                window.Height -= bottomDifference;
                            }
                        }
                    }

                    window.Left = x;
                    window.Top = y;
                }

                catch (Exception)
                {
                }
            }


            /// <summary>
            /// True when any edge of the rectangle falls outside SystemParameters.WorkArea, the
            /// primary display's work area.
            /// </summary>
            static bool IsOutsideVirtualScreen(double left, double top, double width, double height)
            {
                double vLeft = SystemParameters.WorkArea.Left;
                double vTop = SystemParameters.WorkArea.Top;
                double vWidth = SystemParameters.WorkArea.Width;
                double vHeight = SystemParameters.WorkArea.Height;

                if (left < vLeft || top < vTop || left + width > vLeft + vWidth || top + height > vTop + vHeight)
                {
                    return true;
                }

                return false;
            }
        }

        public static void Apply(Window window, WindowSetting setting, bool rememberLocation, bool rememberSize)
        {
            // Unlike the extension in Ex, the setting is used unchecked, so callers must pass a
            // non-null one.
            setting.Apply(window, rememberLocation, rememberSize);
        }

        internal static void ApplyIcon(Window window, bool isDarkMode)
        {
            // Chooses one of two packaged logo resources by isDarkMode.
            BitmapImage iconImage = ELRIBEX.Components.Helpers.BitmapGetter.FromResource(isDarkMode ? "Images/Logo/MRA_logo_250x.png" : "Images/Logo/MRA_logo_dark_250x.png");
            window.Icon = iconImage;
        }
    }
}
