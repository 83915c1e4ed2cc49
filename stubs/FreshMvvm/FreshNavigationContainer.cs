/*
 * Stand-in for FreshMvvm's navigation container: a NavigationPage rooted at a resolved page.
 */
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
  public class FreshNavigationContainer : NavigationPage
  {
    public FreshNavigationContainer(Page page) : base(page)
    {
    }

    /// <summary>A plain navigation stack has one root: when it belongs to page model T, the stack returns to it.</summary>
    public async Task<FreshBasePageModel> SwitchSelectedRootPageModel<T>() where T : FreshBasePageModel
    {
      if (!(RootPage?.BindingContext is T root))
        return null;
      if (Navigation.NavigationStack.Count > 1)
        await PopToRootAsync();
      return root;
    }
  }
}
