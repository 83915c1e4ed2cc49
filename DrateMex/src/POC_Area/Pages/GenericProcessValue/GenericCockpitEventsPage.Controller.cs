/*
 * Connects an events view to a GenericEventViewModel. The constructor gives the view model the
 * trends collection and makes it the binding context. CurrentEvent later passes each newly
 * selected event to the view model's Reset.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using System.Reactive.Subjects;
using DrateMex.MultiAdapter.ViewModel;
using DrateMex.MultiAdapter.Model;

namespace DrateMex.POC_Area.Pages.GenericProcessValue
{
    public partial class GenericCockpitEventsPage : ContentView
    {
        GenericEventViewModel controller;
        readonly ObservableCollection<GenericProcessCutViewModel> Trends;

        GenericEventModel currentEvent;

        public GenericCockpitEventsPage(GenericEventViewModel controller, ObservableCollection<GenericProcessCutViewModel> trends)
        {

            if (trends is null)
                throw new ArgumentNullException(nameof(trends));

            InitializeComponent();

            this.Trends = trends;
            // The view and the view model hold the same collection instance, so changes through
            // either are visible to both.
            controller.Trends = this.Trends;
            BindingContext = this.controller = controller;


        }

        /// <summary>
        /// Selected Event Element changes
        /// </summary>
        public void CurrentEvent(params object[] parentValues)
        {
            var root = this;
            // The first argument is taken as the event. A value of another type becomes null, and
            // an empty argument list throws.
            this.currentEvent = parentValues[0] as GenericEventModel;
            root.controller.Reset(currentEvent);
        }


    }
}
