/*
 * Stand-in for the platform head of Xamarin.Forms (Forms.Init and LoadApplication of the Android
 * activity). Init installs the platform services on a MainLoop owned by the calling thread and the
 * store of Application.Properties;
 * LoadApplication does what the renderers did for the pages: it makes the page on screen appear
 * (and the one it replaces disappear) whenever MainPage, a navigation stack, the modal stack or the
 * selected tab changes, and tells PageShown which page is now on screen; a page that appears on its own (a
 * popup) is told too. Each page that appears is platform-enabled, so that its alerts and action sheets reach
 * the platform: they are printed (title, message, buttons) and answered as a user tapping the accept button
 * (an action sheet: its first button).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Headless
{
  public static class Forms
  {
    static readonly HashSet<NavigationPage> watched = new HashSet<NavigationPage>();
    static readonly HashSet<MultiPage<Page>> watchedTabs = new HashSet<MultiPage<Page>>();
    static readonly object alerts = new object();
    static Application application;
    static Page current;

    public static MainLoop MainLoop { get; private set; }

    public static bool IsInitialized => MainLoop != null;

    /// <summary>The page now on screen (the innermost page of containers), after each change.</summary>
    public static event Action<Page> PageShown;

    /// <summary>Makes the calling thread the main thread. storageFolder holds the platform's own files (Application.Properties, image cache).</summary>
    public static void Init(string storageFolder = null)
    {
      storageFolder = storageFolder ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
        Assembly.GetEntryAssembly()?.GetName().Name ?? "app", "platform");
      MainLoop = new MainLoop();
      Device.PlatformServices = new PlatformServices(MainLoop, storageFolder);
      Device.Info = new HeadlessDeviceInfo();
      Device.SetIdiom(TargetIdiom.Phone);
      Device.SetFlags(new string[0]);
      DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
      PropertiesStore.FilePath = Path.Combine(storageFolder, "Properties.json");
      DependencyService.Register<IDeserializer, PropertiesStore>();
      SynchronizationContext.SetSynchronizationContext(MainLoop.Context);
      watched.Clear();
      watchedTabs.Clear();
      current = null;
      PageShown = null;
      MessagingCenter.Unsubscribe<Page, AlertArguments>(alerts, Page.AlertSignalName);
      MessagingCenter.Subscribe<Page, AlertArguments>(alerts, Page.AlertSignalName, (page, args) =>
      {
        Console.WriteLine($"Alert: \"{args.Title}\" \"{args.Message}\" [{args.Accept}] [{args.Cancel}]");
        MainLoop.Post(() => args.SetResult(args.Accept != null));
      });
      MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(alerts, Page.ActionSheetSignalName);
      MessagingCenter.Subscribe<Page, ActionSheetArguments>(alerts, Page.ActionSheetSignalName, (page, args) =>
      {
        var buttons = (args.Buttons ?? new string[0]).Concat(new[] { args.Destruction, args.Cancel }).Where(b => b != null).ToList();
        Console.WriteLine($"Action sheet: \"{args.Title}\" [{string.Join("] [", buttons)}]");
        MainLoop.Post(() => args.SetResult(buttons.FirstOrDefault()));
      });
    }

    /// <summary>Shows the application's MainPage, follows its page changes and starts it.</summary>
    public static void LoadApplication(Application app)
    {
      application = app;
      app.PropertyChanging += (sender, e) =>
      {
        if (e.PropertyName == nameof(Application.MainPage) && sender == application)
          application.MainPage?.SendDisappearing();
      };
      app.PropertyChanged += (sender, e) =>
      {
        if (e.PropertyName == nameof(Application.MainPage) && sender == application)
          Show(application.MainPage);
      };
      app.PageAppearing += (sender, page) =>
      {
        ((IVisualElementController)page).IsPlatformEnabled = true;
        if (sender == application && page != current && !(page is IPageContainer<Page>))
          PageShown?.Invoke(page);
      };
      app.ModalPushed += (sender, e) => Show(e.Modal);
      app.ModalPopped += (sender, e) =>
      {
        e.Modal.SendDisappearing();
        Show(application.MainPage?.Navigation.ModalStack.LastOrDefault() ?? application.MainPage);
      };
      Show(app.MainPage);
      app.SendStart();
    }

    static void Show(Page page)
    {
      if (page == null)
        return;
      Watch(page);
      current = Innermost(page);
      PageShown?.Invoke(current);
      page.SendAppearing();
    }

    static Page Innermost(Page page)
    {
      while (page is IPageContainer<Page> container && container.CurrentPage != null)
        page = container.CurrentPage;
      return page;
    }

    static void Watch(Page page)
    {
      if (page is IPageContainer<Page> container && container.CurrentPage != null && container.CurrentPage != page)
        Watch(container.CurrentPage);
      if (page is MultiPage<Page> tabs && watchedTabs.Add(tabs))
      {
        var selected = tabs.CurrentPage;
        tabs.CurrentPageChanged += (sender, e) =>
        {
          selected?.SendDisappearing();
          Show(selected = tabs.CurrentPage);
        };
      }
      if (!(page is NavigationPage navigation) || !watched.Add(navigation))
        return;
      navigation.Pushed += (sender, e) =>
      {
        var stack = navigation.Navigation.NavigationStack;
        if (stack.Count > 1)
          stack[stack.Count - 2].SendDisappearing();
        Show(e.Page);
      };
      navigation.Popped += (sender, e) =>
      {
        e.Page.SendDisappearing();
        Show(navigation.CurrentPage);
      };
      navigation.PoppedToRoot += (sender, e) =>
      {
        if (((PoppedToRootEventArgs)e).PoppedPages.Contains(current))
          current.SendDisappearing();
        Show(navigation.CurrentPage);
      };
    }
  }
}
