/*
 * Stand-in for FreshMvvm's resolver: the page of XxxPageModel is the type named with "PageModel"
 * replaced by "Page" throughout its full name (DrateMex.PageModels.HomePageModel ->
 * DrateMex.Pages.HomePage), in the page model's assembly. The page model comes from the IoC
 * container, so its constructor gets the registered services.
 */
using System;
using FreshTinyIoC;
using Xamarin.Forms;

namespace FreshMvvm
{
  public static class FreshPageModelResolver
  {
    public static Page ResolvePageModel<T>(object initData = null) where T : FreshBasePageModel
    {
      var pageModel = (FreshBasePageModel)FreshTinyIOCBuiltIn.Current.Resolve(typeof(T));
      var pageName = typeof(T).FullName.Replace("PageModel", "Page");
      var pageType = typeof(T).Assembly.GetType(pageName) ?? throw new InvalidOperationException("No page " + pageName + " for " + typeof(T).FullName);
      var page = (Page)Activator.CreateInstance(pageType);

      pageModel.CurrentPage = page;
      pageModel.CoreMethods = new PageModelCoreMethods(page);
      pageModel.WireEvents(page);
      pageModel.Init(initData);
      page.BindingContext = pageModel;
      return page;
    }
  }
}
