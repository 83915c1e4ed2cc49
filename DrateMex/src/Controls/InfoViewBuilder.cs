/*
 * Turns a list of InfoViewModel rows into child views of a vertical stack. Setting InfoViewSource,
 * directly or through a binding, runs the bindable property's change callback, which clears the
 * old children and builds new ones. Each row becomes a title label paired either with a string
 * value in a column FlexLayout or with a lock icon in a horizontal StackLayout. The lock icon
 * comes from a themed embedded resource.
 */
using System;
using System.Collections.Generic;
using DrateMex.Classes;
using DrateMex.Models;
using Xamarin.Forms;

namespace DrateMex.Controls
{
    public class InfoViewBuilder : StackLayout
    {
        /// <summary>
        /// Two-way bindable property whose propertyChanged callback, CreateStackDesign, rebuilds
        /// the children whenever the value changes.
        /// </summary>
        public static readonly BindableProperty InfoViewSourceProperty = BindableProperty.Create(nameof(InfoViewSource), typeof(List<InfoViewModel>), typeof(InfoViewBuilder), default(List<InfoViewModel>), BindingMode.TwoWay, null, propertyChanged: CreateStackDesign);
        List<InfoViewModel> _infoViewSource;
        public List<InfoViewModel> InfoViewSource
        {
            get { return (List<InfoViewModel>)GetValue(InfoViewSourceProperty); }
            set
            {
                // The comparison is by reference, because List does not override Equals. Items
                // added to or removed from the same list instance therefore cause no rebuild.
                if (object.Equals(InfoViewSource, value))
                    return;
                _infoViewSource = value;
                SetValue(InfoViewSourceProperty, value);
            }
        }
        static void CreateStackDesign(BindableObject bindable, object oldValue, object newValue)
        {
            var infoViewBuilder = (InfoViewBuilder)bindable;
            infoViewBuilder.VerticalOptions = LayoutOptions.FillAndExpand;
            var infoViewModelList = (List<InfoViewModel>)newValue;
            // A null list leaves the existing children in place, because clearing happens only
            // inside CreateDynamicChildrenAndAdd.
            if (infoViewModelList != null)
            {
                CreateDynamicChildrenAndAdd(infoViewBuilder, infoViewModelList);
            }
        }

        static void CreateDynamicChildrenAndAdd(InfoViewBuilder infoViewBuilder, List<InfoViewModel> infoViewModel)
        {
            // Clearing first keeps each new list from being appended to rows built for an earlier
            // one.
            infoViewBuilder.Children.Clear();
            foreach (var val in infoViewModel)
            {
                // ValueForTitle must not be null, since its runtime type picks the row layout
                // below.
                Type dynamicType = val.ValueForTitle.GetType();
                Label zennetraTitle = new Label();
                zennetraTitle.Text = val.TitleText;
                zennetraTitle.TextColor = Util.GetColor("TextColorWhiteOpa70");
                zennetraTitle.LineBreakMode = LineBreakMode.WordWrap;
                zennetraTitle.FontSize = 13;
                zennetraTitle.HorizontalOptions = LayoutOptions.StartAndExpand;

                // The type must match exactly. Only string and Image themselves are handled, so
                // values of any other type, including Image subclasses, add no row.
                if (dynamicType == typeof(string))
                {
                    // Grow factors 0.4 and 0.6 split the spare space between title and value.
                    // Because the direction is Column, that space is height, not width.
                    FlexLayout.SetGrow(zennetraTitle, 0.4f);

                    Label valueTitle = new Label();
                    valueTitle.Text = val.ValueForTitle as string;
                    valueTitle.HorizontalOptions = LayoutOptions.End;
                    valueTitle.HorizontalTextAlignment = TextAlignment.End;
                    valueTitle.TextColor = Util.GetColor("TextColorWhiteOpa70");
                    valueTitle.LineBreakMode = LineBreakMode.WordWrap;
                    valueTitle.Padding = new Thickness(0, 0, 5, 0);
                    FlexLayout.SetGrow(valueTitle, 0.6f);

                    var stackTitle = new FlexLayout();
                    stackTitle.VerticalOptions = LayoutOptions.FillAndExpand;
                    stackTitle.Direction = FlexDirection.Column;
                    stackTitle.Children.Add(zennetraTitle);
                    stackTitle.Children.Add(valueTitle);

                    infoViewBuilder.Children.Add(stackTitle);
                }
                else if (dynamicType == typeof(Image))
                {
                    zennetraTitle.HorizontalOptions = LayoutOptions.FillAndExpand;

                    Image lockImage = new Image();
                    var modelImage = val.ValueForTitle as Image;
                    // The incoming Image is read only for its source text. A source whose string
                    // form equals the open-lock file gets the themed open icon, and anything else
                    // gets the closed icon.
                    if (modelImage.Source.ToString().Equals("File: lock_open.png"))
                    {
                        lockImage.Source = ImageSource.FromResource(App.ThemedIconPath + ".lock_open.png");
                    }
                    else
                    {
                        lockImage.Source = ImageSource.FromResource(App.ThemedIconPath + ".lock_closed.png");
                    }
                    lockImage.WidthRequest = 20;
                    lockImage.HorizontalOptions = LayoutOptions.EndAndExpand;
                    FlexLayout.SetGrow(lockImage, 0.3f);

                    var stackTitle = new StackLayout();
                    stackTitle.VerticalOptions = LayoutOptions.FillAndExpand;
                    stackTitle.Orientation = StackOrientation.Horizontal;
                    stackTitle.Children.Add(zennetraTitle);
                    stackTitle.Children.Add(lockImage);

                    infoViewBuilder.Children.Add(stackTitle);

                }
            }
        }

        #region constructors
        public InfoViewBuilder()
        {

        }
        #endregion
    }
}
