/*
 * Code-behind for one carousel page that edits either a switch point (page index 0, 1 or 2 for SSC
 * 1–3) or the valve offset (page index 3) on a touchable pie chart. The constructor binds the page
 * to its model, builds a TouchProgressPieView, places it in the grid, and fills labels, sliders
 * and two selectable-button groups from the chart data. Drag callbacks from the pie update the
 * shown angle and the bound model, and process-value events redraw the pie while swiping is
 * enabled. The teach button subscribes to queue responses filtered by a lock-guarded list of
 * command IDs, queues two IO-Link writes, and moves this page's arc to the current process value
 * when the teach write returns 200. Tapping a value opens a dialog popup whose close event is
 * routed to an update handler.
 */
using CarouselView.FormsPlugin.Abstractions;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor;
using DrateMex.Classes;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Classes.ProcessValueProvider;
using DrateMex.Controls;
using DrateMex.Controls.SelectableButtons;
using static DrateMex.Controls.SelectableButtons.SelectableButtons;
using DrateMex.Models;
using DrateMex.Pages;
using DrateMex.POC_Area.PageModels;
using DrateMex.Resources.Localization;
using PlugCommandApi.Classes.BTPlug;
using PlugCommandApi.Classes.Models.IoTCore.GenericExtensions;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using PlugCommandApi.Queuing;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.POC_Area.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ConfigureSSCPage : ContentView
	{

		/// <summary>
		/// Carousel hosting this page. The drag callbacks set its IsSwipeEnabled directly, and
		/// OnResposeDataReceived uses it to decide whether to redraw.
		/// </summary>
		public CarouselViewControl CurrentCarouselView
		{
			get
			{
				return this.currentCarouselView;
			}
			set
			{
				// Raises PropertyChanged only when a different instance is assigned.
				if (!object.Equals(this.currentCarouselView, value))
				{
					this.currentCarouselView = value;
					base.OnPropertyChanged("CurrentCarouselView");
				}
			}
		}


		/// <summary>
		/// All page models; the bound model is the entry at CurrentPageInex + 1.
		/// </summary>
		private List<ConfigureSSCPageModel> PVRConfigureSSCPageModels
		{
			get
			{
				return this.pvrConfigureSSCPageModels;
			}
			set
			{
				if (!object.Equals(this.PVRConfigureSSCPageModels, value))
				{
					this.pvrConfigureSSCPageModels = value;
					base.OnPropertyChanged("PVRConfigureSSCPageModels");
				}
			}
		}

		/// <summary>
		/// 0, 1 and 2 pick SSC 1–3 and their arc in the pie's _ChartData; 3 is the offset page.
		/// </summary>
		private readonly int CurrentPageInex;

		/// <summary>
		/// True only when the page index is 3; this switches the page between offset editing and
		/// switch-point editing.
		/// </summary>
		private bool IsOffset;

		private DrateMex.Controls.TouchProgressPieView sKCanvasViewPie;

		private const double Rad2Deg = 180.0 / Math.PI;

		private const double Deg2Rad = Math.PI / 180.0;

		private CarouselViewControl currentCarouselView;

		private List<ConfigureSSCPageModel> pvrConfigureSSCPageModels;

		public static List<PieDataModel> _ChartData;

		private List<SelectableButton> selectableButtons;

		private List<SelectableButton> offsetSelectableButtons;

		/// <summary>
		/// Response subscription for the current teach run; AddTeachObserver replaces it, and
		/// HandleTeachCommandResponse disposes it once every awaited ID has answered.
		/// </summary>
		private IDisposable TeachCommandSubscription;

		private List<long> touchIds = new List<long>();

		/// <summary>
		/// IDs of queued commands whose responses are still awaited. The UI thread and the
		/// NewThreadScheduler observer both use it, so every access takes a lock on it.
		/// </summary>
		private List<int> CommandIdsToListen = new List<int>();

		/// <summary>
		/// IDs stamped on the two teach requests so their responses can be told apart in the
		/// queue's response stream.
		/// </summary>
		private const int SET_SP1_TEACH_COMMAND_ID = 12;

		private const int TEACH_COMMAND_ID = 23;

		private zennetraDialogObject _zennetraDialogObject;

		/// <summary>
		/// Order matters: BindingContext is set before InitializeComponent so the XAML bindings
		/// resolve against the model. The pie is created before SetControlVisibility reads its
		/// _ChartData, and SetOffsetAngle runs last, once the pie exists.
		/// </summary>
		public ConfigureSSCPage(List<ConfigureSSCPageModel> pvrConfigureSSCPageModels, int currrentindex)
		{
			this.CurrentPageInex = currrentindex;
			this.IsOffset = (this.CurrentPageInex == 3);
			DrateMex.Controls.TouchProgressPieView.CurrentPageIndex = currrentindex;
			// Offset by one: index 0 binds entry 1 and index 3 binds entry 4, so the list needs at
			// least currrentindex + 2 entries.
			base.BindingContext = pvrConfigureSSCPageModels[currrentindex + 1];
			this.InitializeComponent();
			this.PVRConfigureSSCPageModels = pvrConfigureSSCPageModels;
			this.sKCanvasViewPie = new DrateMex.Controls.TouchProgressPieView(ConvertModelToBindable());
			// Places the pie in column 1, row 0 of the main grid.
			this.PageMainGrid.Children.Add(this.sKCanvasViewPie, 1, 0);
			this.SetControlVisibility();
			this.SetupSelectableButtonsView();
			this.SetupOffsetSelectableButtonsView();
			// The live-angle overlay stays hidden until AngleChangeing shows it during a drag.
			this.ChangingAngleLayout.IsVisible = false;
			this.TeachButton.SetDynamicResource(BackgroundColorProperty, "ButtonUnselectedBgColor");
			this.SubscribeUnsubscribe();
			this.NameValue.TextColor = CheckAndAssignColorToDirtyChange(Controls.DirtyChangeType.Angle);
			this.OffsetValue.TextColor = CheckAndAssignColorToDirtyChange(Controls.DirtyChangeType.OffsetValue);
			this.SetOffsetAngle();
		}

		private void PageIndexChanging(string obj)
		{
			this.sKCanvasViewPie.InvalidateSurface();
		}

		/// <summary>
		/// Process-value handler. It acts only when a carousel is set and swiping is enabled, so no
		/// redraw happens mid-drag, and only when more than one value arrived. The first value is
		/// parsed into the shared singleton (for example "45.5" becomes 45.5f), and the redraw is
		/// posted to the main thread.
		/// </summary>
		public void OnResposeDataReceived(object sender, EventArgs eventArgs)
		{
			if (this.CurrentCarouselView != null && this.CurrentCarouselView.IsSwipeEnabled)
			{
				List<DeviceProcessValueDto> pDList = (eventArgs as ProcessValueEventArgs).PDList;
				if (pDList != null && pDList.Count > 1)
				{
					ParameterConfigurationSingleton.CurrentProcessValue = float.Parse(pDList[0].Value.ToString());
					Device.BeginInvokeOnMainThread(delegate
					{
						this.sKCanvasViewPie.InvalidateSurface();
					});
				}
			}
		}

		/// <summary>
		/// Drag-end callback: it hides the overlay and re-enables swiping. Any exception, such as a
		/// failed parse, is caught and ignored, which leaves the display as it was.
		/// </summary>
		private void AngleChanged(TouchProgressPieView obj)
		{
			try
			{
				this.ChangingAngleLayout.IsVisible = false;
				this.CurrentCarouselView.IsSwipeEnabled = true;
				if (this.IsOffset)
				{
					// On the offset page, a new offset is taken only when the pointer landed on no
					// arc. ValveOffset is stored in the range -180 to 180: 270 becomes "-90.0",
					// while 90 stays "90.0".
					if (obj.CurrentSelectArc == null)
					{
						this.OffsetValue.Text = PieDataPlottingLogic.GetDisplayAngle(obj.mPointerPosition);
						(base.BindingContext as ConfigureSSCPageModel).ValveOffset = ((obj.mPointerPosition > 180f) ? (obj.mPointerPosition - 360f) : obj.mPointerPosition).ToString("0.0");
						this.SelectButtonForOffset(obj.mPointerPosition);
					}
				}
				else
				{
					// On an SSC page, only drags on this page's own arc count; ValidateOpenClose
					// decides whether the new angle is accepted.
					if (this.sKCanvasViewPie._ChartData.IndexOf(obj.CurrentSelectArc) == this.CurrentPageInex)
					{
						if (this.ValidateOpenClose(obj.mPointerPosition))
						{
							this.NameValue.Text = PieDataPlottingLogic.GetDisplayAngle(obj.mPointerPosition);
							this.NameValue.TextColor = CheckAndAssignColorToDirtyChange(Controls.DirtyChangeType.Angle);
						}
						else
						{
							// A rejected angle snaps the pointer back to the last accepted value
							// shown, for example "45.0º" gives 45.0.
							float outOfLimitAngle = float.Parse(this.NameValue.Text.Replace("º", ""));
							this.sKCanvasViewPie.SetTheTouchPoint(outOfLimitAngle);
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Offset page only: it parses the stored ValveOffset (negative values such as -90.0 are
		/// passed as they are), places the pointer there and selects the matching offset button.
		/// </summary>
		private void SetOffsetAngle()
		{
			if (this.IsOffset)
			{
				float angle = float.Parse((base.BindingContext as ConfigureSSCPageModel).ValveOffset);
				this.sKCanvasViewPie.SetTheTouchPoint(angle);
				this.SelectButtonForOffset(angle);
			}
		}

		/// <summary>
		/// Drag-in-progress callback: it shows the live angle and turns off carousel swiping so the
		/// drag cannot change pages; AngleChanged turns swiping back on.
		/// </summary>
		private void AngleChangeing(TouchProgressPieView obj)
		{
			this.ChangingAngleLayout.IsVisible = true;
			this.CurrentCarouselView.IsSwipeEnabled = false;
			this.ChangingAngle.Text = PieDataPlottingLogic.GetDisplayAngle(obj.mPointerPosition);
		}

		/// <summary>
		/// Reads this page's arc, or the first arc when the index is past the chart's count (for
		/// example the offset page, index 3, with three arcs), then fills the controls on the main
		/// thread.
		/// </summary>
		private void SetControlVisibility()
		{
			PieDataModel currentItem;
			if (this.CurrentPageInex >= this.sKCanvasViewPie._ChartData.Count)
			{
				currentItem = this.sKCanvasViewPie._ChartData.FirstOrDefault<PieDataModel>();
			}
			else
			{
				currentItem = this.sKCanvasViewPie._ChartData[this.CurrentPageInex];
			}
			Device.BeginInvokeOnMainThread(delegate
			{
				this.NameTitle.Text = ((this.CurrentPageInex == 0) ? cmnLocalization.pvrResource.TxtParameterSSC1Open : ((this.CurrentPageInex == 1) ? cmnLocalization.pvrResource.TxtParameterSSC2Close : ((this.CurrentPageInex == 2) ? cmnLocalization.pvrResource.TxtParameterSSC3Seat : cmnLocalization.pvrResource.TxtOffset)));
				float? seal = currentItem.Seal;
				// Shown angle is StartAngle + Tolerance + Seal, with a null Seal counted as 0:
				// start 30, tolerance 5 and seal 2 show 37.
				this.NameValue.Text = PieDataPlottingLogic.GetDisplayAngle(currentItem.StartAngle + currentItem.Tolerance + ((seal != null) ? seal.Value : 0f));
				this.ToleranceSlider.Value = (double)currentItem.Tolerance;
				this.HysteresisSlider.Value = (double)currentItem.Hysteresis;
				Slider sealSlider = this.SealSlider;
				seal = currentItem.Seal;
				sealSlider.Value = (double)((seal != null) ? seal.Value : 0f);
				// ColorCode is converted to an integer and used as the picker's selected index.
				this.ColorPicker.SelectedIndex = Convert.ToInt32(currentItem.ColorCode);
				VisualElement setterStack = this.SetterStack;
				// The offset page shows the offset stack and its buttons and hides the setter
				// stack and the list; SSC pages do the reverse.
				this.OffsetStack.IsVisible = this.IsOffset;
				bool isVisible = this.IsOffset;
				this.SelectableButtonsViewOffset.IsVisible = isVisible;
				setterStack.IsVisible = !isVisible;
				this.listStack.IsVisible = !this.IsOffset;
			});
		}

		public List<SelectableButton> SelectableButtons
		{
			get
			{
				return this.selectableButtons;
			}
			set
			{
				if (!object.Equals(this.SelectableButtons, value))
				{
					this.selectableButtons = value;
					base.OnPropertyChanged("SelectableButtons");
				}
			}
		}

		public List<SelectableButton> OffsetSelectableButtons
		{
			get
			{
				return this.offsetSelectableButtons;
			}
			set
			{
				if (!object.Equals(this.OffsetSelectableButtons, value))
				{
					this.offsetSelectableButtons = value;
					base.OnPropertyChanged("OffsetSelectableButtons");
				}
			}
		}

		/// <summary>
		/// Each read builds a new Command wrapping the handler.
		/// </summary>
		public Command<SelectableButton> OnButtonSelectedCommand
		{
			get
			{
				return new Command<SelectableButton>(new Action<SelectableButton>(this.OnButtonSelected));
			}
		}

		public Command<SelectableButton> OnConfigLogicSelectedCommand
		{
			get
			{
				return new Command<SelectableButton>(new Action<SelectableButton>(this.OnConfigLogicSelected));
			}
		}

		/// <summary>
		/// Offset button handler. State 0 (free) only resets ValveOffset to "0.0" and does not move
		/// the pointer; state 1 snaps to 0°. Every state ends by recoloring the offset text by its
		/// dirty state.
		/// </summary>
		private void OnButtonSelected(SelectableButton selectableButton)
		{
			if (selectableButton.State == 0)
			{
				(base.BindingContext as ConfigureSSCPageModel).ValveOffset = "0.0";
			}
			else
			{
				if (selectableButton.State == 1)
				{
					this.sKCanvasViewPie.SetTheTouchPoint(0f);
					this.OffsetValue.Text = PieDataPlottingLogic.GetDisplayAngle(0f);
					(base.BindingContext as ConfigureSSCPageModel).ValveOffset = "0.0";
				}
				else
				{
					if (selectableButton.State == 2)
					{
						// State 2 snaps to the middle of the first arc: StartAngle 20 and
						// SweepAngle 40 give 20 + 40/2 = 40.
						PieDataModel pieDataModel = this.sKCanvasViewPie._ChartData[0];
						this.sKCanvasViewPie.SetTheTouchPoint(pieDataModel.StartAngle + pieDataModel.SweepAngle / 2f);
						this.OffsetValue.Text = PieDataPlottingLogic.GetDisplayAngle(pieDataModel.StartAngle + pieDataModel.SweepAngle / 2f);
						(base.BindingContext as ConfigureSSCPageModel).ValveOffset = (pieDataModel.StartAngle + pieDataModel.SweepAngle / 2f).ToString("0.0");
					}
					else
					{
						if (selectableButton.State == 3)
						{
							// State 3 uses the middle of the second arc plus its Seal: 100 + 60/2
							// + 5 = 135.
							PieDataModel pieDataModel2 = this.sKCanvasViewPie._ChartData[1];
							this.sKCanvasViewPie.SetTheTouchPoint(pieDataModel2.StartAngle + pieDataModel2.SweepAngle / 2f + ((pieDataModel2.Seal != null) ? pieDataModel2.Seal.Value : 0f));
							this.OffsetValue.Text = PieDataPlottingLogic.GetDisplayAngle(pieDataModel2.StartAngle + pieDataModel2.SweepAngle / 2f + ((pieDataModel2.Seal != null) ? pieDataModel2.Seal.Value : 0f));
							(base.BindingContext as ConfigureSSCPageModel).ValveOffset = (pieDataModel2.StartAngle + pieDataModel2.SweepAngle / 2f + ((pieDataModel2.Seal != null) ? pieDataModel2.Seal.Value : 0f)).ToString("0.0");
						}
					}
				}
			}
			this.OffsetValue.TextColor = CheckAndAssignColorToDirtyChange(Controls.DirtyChangeType.OffsetValue);
		}

		/// <summary>
		/// Stores the chosen state as a string (0 for high active, 1 for low active) in the model's
		/// ConfigLogic.
		/// </summary>
		private void OnConfigLogicSelected(SelectableButton selectableButton)
		{
			(base.BindingContext as ConfigureSSCPageModel).ConfigLogic = selectableButton.State.ToString();
		}

		/// <summary>
		/// Two-button config-logic group with high active preselected; the view also receives the
		/// model's parameter name and its current ConfigLogic value.
		/// </summary>
		private void SetupSelectableButtonsView()
		{
			this.SelectableButtons = new List<SelectableButton>
			{
				new SelectableButton
				{
					State = 0,
					Title = cmnLocalization.pvrResource.TxtHighActive,
					IsSelected = true
				},
				new SelectableButton
				{
					State = 1,
					Title = cmnLocalization.pvrResource.TxtLowActive,
					IsSelected = false
				}
			};
			this.SelectableButtonsViewSSC.ButtonList = this.SelectableButtons;
			this.SelectableButtonsViewSSC.OnButtonSelectCommand = this.OnConfigLogicSelectedCommand;
			this.SelectableButtonsViewSSC.ParamName = (base.BindingContext as ConfigureSSCPageModel).sscParamClass.SSCConfiLogic;
			this.SelectableButtonsViewSSC.ButtonValue = (base.BindingContext as ConfigureSSCPageModel).ConfigLogic;
		}

		/// <summary>
		/// Four offset buttons whose states match the branches in OnButtonSelected, with "0°"
		/// preselected; dirty tracking is turned off for this view.
		/// </summary>
		private void SetupOffsetSelectableButtonsView()
		{
			this.OffsetSelectableButtons = new List<SelectableButton>
			{
				new SelectableButton
				{
					State = 0,
					Title = cmnLocalization.pvrResource.TxtFree,
					IsSelected = false
				},
				new SelectableButton
				{
					State = 1,
					Title = "0°",
					IsSelected = true
				},
				new SelectableButton
				{
					State = 2,
					Title = "SSC 1",
					IsSelected = false
				},
				new SelectableButton
				{
					State = 3,
					Title = "SSC 2",
					IsSelected = false
				}
			};
			this.SelectableButtonsViewOffset.ButtonList = this.OffsetSelectableButtons;
			this.SelectableButtonsViewOffset.OnButtonSelectCommand = this.OnButtonSelectedCommand;
			this.SelectableButtonsViewOffset.DisableDirtyLogic = true;
		}

		/// <summary>
		/// The static alert flag is raised before validation and cleared again when
		/// ValidateOpenClose rejects the current process value; only an accepted value starts a
		/// teach.
		/// </summary>
		private void zennetraButton_Clicked(object sender, EventArgs e)
		{
			TouchProgressPieView.NeedToShowAlert = true;
			this.TeachButton.SetDynamicResource(BackgroundColorProperty, "ButtonSelectedBgColor");
			if (ValidateOpenClose(ParameterConfigurationSingleton.CurrentProcessValue))
			{
				PerformTeach();
			}
			else
			{
				Controls.TouchProgressPieView.NeedToShowAlert = false;
			}
		}

		/// <summary>
		/// The observer is attached before the commands are queued so that no response can arrive
		/// unobserved.
		/// </summary>
		private void PerformTeach()
		{
			this.AddTeachObserver();
			this.QueueTeachCommands();
		}

		/// <summary>
		/// Disposes any earlier subscription, clears the awaited IDs, and subscribes to the queue's
		/// CommandResponseReceived event. Responses are filtered through IsListeningTo and
		/// delivered on a new thread, and errors and completion are ignored.
		/// </summary>
		private void AddTeachObserver()
		{
			IObserver<IoTCommandResponseEventArgs> observer = Observer.Create<IoTCommandResponseEventArgs>(delegate (IoTCommandResponseEventArgs result)
			{
				this.HandleTeachCommandResponse(result);
			}, delegate (Exception onerror)
			{
			}, delegate ()
			{
			});
			IDisposable previousSubscription = this.TeachCommandSubscription;
			if (previousSubscription != null)
			{
				previousSubscription.Dispose();
			}
			lock (this.CommandIdsToListen)
			{
				this.CommandIdsToListen.Clear();
			}
			this.TeachCommandSubscription = (from x in Observable.FromEventPattern<IoTCommandResponseEventArgs>(QueueProcessor.Instance, "CommandResponseReceived")
											 where this.IsListeningTo(x.EventArgs.CommandId)
											 select x.EventArgs).ObserveOn(NewThreadScheduler.Default).Subscribe(observer);
		}

		private bool IsListeningTo(int commandId)
		{
			lock (this.CommandIdsToListen)
			{
				return this.CommandIdsToListen.Contains(commandId);
			}
		}

		/// <summary>
		/// Both IDs are registered before sending so the filter lets their responses through. A
		/// port must be selected, because App.SelectedPortNumber.Value is read.
		/// </summary>
		private void QueueTeachCommands()
		{
			lock (this.CommandIdsToListen)
			{
				this.CommandIdsToListen.Add(SET_SP1_TEACH_COMMAND_ID);
				this.CommandIdsToListen.Add(TEACH_COMMAND_ID);
			}
			int currentPageInex = this.CurrentPageInex + 1;
			// Page index + 1 as two-digit hex: index 0 gives "01" and index 2 gives "03".
			string sscNo =Convert.ToInt32(currentPageInex.ToString()).ToString("X2");
			IoTCoreRequest iotCoreRequest = new IoTCoreRequest().CreateIoLinkWriteCommand(App.SelectedPortNumber.Value, 58, 0, sscNo);
			iotCoreRequest.CommandId = SET_SP1_TEACH_COMMAND_ID;
			iotCoreRequest.SendCommand(true);
			IoTCoreRequest iotCoreRequest2 = new IoTCoreRequest().CreateIoLinkWriteCommand(App.SelectedPortNumber.Value, 2, 0, "41");
			iotCoreRequest2.CommandId = TEACH_COMMAND_ID;
			iotCoreRequest2.SendCommand(true);
		}

		/// <summary>
		/// Each response removes its own ID. Only the teach ID changes the UI, always through the
		/// main thread, because this runs on the observer's thread; the SSC-select response only
		/// clears its ID.
		/// </summary>
		private void HandleTeachCommandResponse(IoTCommandResponseEventArgs result)
		{
			lock (this.CommandIdsToListen)
			{
				this.CommandIdsToListen.Remove(result.CommandId);
			}
			if (result.CommandId == TEACH_COMMAND_ID && result.ResponseCode == 200)
			{
				Device.BeginInvokeOnMainThread(async delegate
				{
					float currentProcessValue = ParameterConfigurationSingleton.CurrentProcessValue;
					// On success, the arc's StartAngle is recomputed from the process value with
					// the arc's tolerance and seal, and the value is written back through
					// UpdateSSCOnTeach before the pointer moves.
					this.sKCanvasViewPie._ChartData[this.CurrentPageInex].StartAngle = PieDataPlottingLogic.GetStartAngle(ParameterConfigurationSingleton.CurrentProcessValue, this.sKCanvasViewPie._ChartData[this.CurrentPageInex].Tolerance, this.sKCanvasViewPie._ChartData[this.CurrentPageInex].Seal);
					this.NameValue.Text = PieDataPlottingLogic.GetDisplayAngle(currentProcessValue);
					this.UpdateSSCOnTeach(currentProcessValue.ToString("0.0"));
					this.sKCanvasViewPie.SetTheTouchPoint(ParameterConfigurationSingleton.CurrentProcessValue);
					this.TeachButton.SetDynamicResource(BackgroundColorProperty, "ButtonUnselectedBgColor");
                	await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new zennetraPopupToastPage(cmnLocalization.pvrResource.TeachSuccess, ToastPopupIcon.Ok), true);
				});
			}
			else
			{
				if (result.CommandId == TEACH_COMMAND_ID && result.ResponseCode != 200)
				{
					Device.BeginInvokeOnMainThread(async delegate
					{
						this.TeachButton.SetDynamicResource(BackgroundColorProperty, "ButtonUnselectedBgColor");
                	await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new zennetraPopupToastPage(cmnLocalization.pvrResource.TxtTeachError, ToastPopupIcon.Error), true);
					});
				}
			}
			// The subscription is disposed only after both responses arrive; if one never comes,
			// it stays until the next teach replaces it.
			bool allTeachResponsesReceived;
			lock (this.CommandIdsToListen)
			{
				allTeachResponsesReceived = this.CommandIdsToListen.Count == 0;
			}
			if (allTeachResponsesReceived)
			{
				IDisposable teachCommandSubscription = this.TeachCommandSubscription;
				if (teachCommandSubscription != null)
				{
					teachCommandSubscription.Dispose();
				}
			}
		}

		/// <summary>
		/// Builds a confirm/cancel dialog with validation, kept in a field, and attaches the
		/// optional handler to PopupPageClosed. ConfigureAwait(true) resumes on the UI context.
		/// </summary>
		private async Task CreateAndPushPopUp(string title, string value, EventHandler eventHandler = null)
		{
			this._zennetraDialogObject = new zennetraDialogObject
			{
				Title = title,
				Caption = value,
				IsCancelAvailable = true,
				PosButtonText = cmnLocalization.pvrResource.DlgConfirmText,
				NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel,
				IsValidationRequired = true
			};
			if (eventHandler != null)
			{
				this._zennetraDialogObject.PopupPageClosed += eventHandler;
			}
			await base.Navigation.PushPopupAsync(new SetValueDialogPopUp(this._zennetraDialogObject), true).ConfigureAwait(true);
		}

		private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			// Dialog title comes from the page index, and the current value is passed without its
			// º sign.
			string ssc = (this.CurrentPageInex == 0) ? "SSC 1" : ((this.CurrentPageInex == 1) ? "SSC 2" : ((this.CurrentPageInex == 2) ? "SSC 3" : "Offset"));
			await this.CreateAndPushPopUp(ssc, this.NameValue.Text.Replace("º", ""), new EventHandler(this.SSCValueUpdated));
		}

		private async void ToleranceValueUpdate(object sender, EventArgs e)
		{
			// Reads the tolerance from this page's arc with one decimal place.
			await this.CreateAndPushPopUp(cmnLocalization.pvrResource.TxtTolerance, this.sKCanvasViewPie._ChartData[this.CurrentPageInex].Tolerance.ToString("0.0"), new EventHandler(this.ToleranceValueUpdated));
		}

		private async void SealValueUpdate(object sender, EventArgs e)
		{
			// Needs a non-null Seal on this page's arc, because Seal.Value is read.
			await this.CreateAndPushPopUp(cmnLocalization.pvrResource.TxtSeal, this.sKCanvasViewPie._ChartData[this.CurrentPageInex].Seal.Value.ToString("0.0"), new EventHandler(this.SealValueUpdated));
		}

		private async void HysteresisValueUpdate(object sender, EventArgs e)
		{
			// Reads the hysteresis from this page's arc and hands the dialog's close event to
			// HysteresisValueUpdated.
			await this.CreateAndPushPopUp(cmnLocalization.pvrResource.TxtHysteresis, this.sKCanvasViewPie._ChartData[this.CurrentPageInex].Hysteresis.ToString("0.0"), new EventHandler(this.HysteresisValueUpdated));
		}
	}
}
