/*
 * Shows a splash page with a ring of 180 small gray squares around a centered icon, then recolors
 * the squares one at a time as a progress animation. The constructor builds the squares and starts
 * the animation. Layout size changes place them on the circle. When the loop finishes, the app's
 * main page is replaced.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DrateMex.PageModels.cmnPageModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace DrateMex.Pages.cmnPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SplashPage : ContentPage
    {
        /// <summary>
        /// One square per 2 degrees of the ring (360 / 180).
        /// </summary>
        BoxView[] ProgressBoxes = new BoxView[180];
        int CircleParentHeight = 135;
        int ImageHeight = 130;

        public SplashPage()
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, "");

            CreateCircleAndShowProgress();
        }

        void CreateCircleAndShowProgress()
        {
            // animate

            CreateTheCircle();
            ShowProgress();
        }

        void CreateTheCircle()
        {
            // Draw circle of BoxViews
            for (int i = 0; i < ProgressBoxes.Length; i++)
            {
                ProgressBoxes[i] = new BoxView { Color = Color.LightGray };
                backgroundProgressCircle.Children.Add(ProgressBoxes[i]);
            }
        }

        void OnAbsoluteLayoutSizeChanged(object sender, System.EventArgs args)
        {
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                CircleParentHeight = 165;
            }

            // Calculate some values
            Point center = new Point(backgroundProgressCircle.Width / 2, backgroundProgressCircle.Height / 2);
            // Both arguments are the same field, so the radius ignores the layout's real size:
            // 0.45 * 135 = 60.75 on phones, 0.45 * 165 = 74.25 on tablets.
            double radius = 0.45 * Math.Min(CircleParentHeight, CircleParentHeight);

            // Rearrange the positions and angles of the BoxViews.
            for (int i = 0; i < ProgressBoxes.Length; i++)
            {
                double size = 4;
                // Angle runs clockwise from the top. For example, i = 45 gives pi/2, so x =
                // center.X + radius - 2, the rightmost point.
                double angle = i * 2 * Math.PI / ProgressBoxes.Length;

                // Subtracting size / 2 centers each 4-unit square on its point of the ring.
                double x = center.X + radius * Math.Sin(angle) - size / 2;
                double y = center.Y - radius * Math.Cos(angle) - size / 2;

                AbsoluteLayout.SetLayoutBounds(ProgressBoxes[i],
                    new Rectangle(x, y, size, size));

                // Converts radians to degrees so each square is rotated to match its angle, e.g.
                // 90 for i = 45.
                ProgressBoxes[i].Rotation = 180 * angle / Math.PI;
            }
            AbsoluteLayout.SetLayoutBounds(backgroundIcon,
                    new Rectangle(center.X - 0.5 * ImageHeight, center.Y - 0.5 * ImageHeight, ImageHeight, ImageHeight));
        }

        async void ShowProgress()
        {
            for (int i = 0; i < ProgressBoxes.Length; i++)
            {
                if (Device.RuntimePlatform == "iOS")
                {
                    // 180 steps of at least 10 ms make the iOS animation last about 1.8 seconds or
                    // more.
                    await Task.Delay(10);
                }
                else {
                    await Task.Delay(1);
                }

                ProgressBoxes[i].Color = (Color)Application.Current.Resources["DefaultTextColor"];
            }
            await Task.Delay(1);
            // Runs only after every square is recolored, replacing this page as the app's root.
            Application.Current.MainPage = App.MainNavigationContainer;
        }
    }
}
