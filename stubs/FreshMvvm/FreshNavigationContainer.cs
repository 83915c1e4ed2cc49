/*
 * Stand-in for FreshMvvm's navigation container: a NavigationPage rooted at a resolved page. Its
 * roots are the app's tabs: switching to page model T makes T's page the root (the page it had
 * before, or a newly resolved one) and drops what was pushed above the old root.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
  public class FreshNavigationContainer : NavigationPage
  {
    readonly List<Page> roots = new List<Page>();

    public FreshNavigationContainer(Page page) : base(page)
    {
      roots.Add(page);
    }

    /// <summary>Makes the page of page model T the root of the stack and shows it; gives its page model.</summary>
    public async Task<FreshBasePageModel> SwitchSelectedRootPageModel<T>() where T : FreshBasePageModel
    {
      var root = roots.FirstOrDefault(x => x.BindingContext is T);
      if (root == null)
        roots.Add(root = FreshPageModelResolver.ResolvePageModel<T>());
      if (root != RootPage)
        Navigation.InsertPageBefore(root, RootPage);
      if (Navigation.NavigationStack.Count > 1)
        await PopToRootAsync();
      return (FreshBasePageModel)root.BindingContext;
    }
  }
}
