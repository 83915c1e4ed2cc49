/*
 * Stand-in for FreshMvvm's navigation helpers of a page model: pages are pushed, popped and removed
 * on the navigation of the page model's own page.
 */
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
  public interface IPageModelCoreMethods
  {
    Task PushPageModel<T>(object data = null, bool modal = false, bool animate = true) where T : FreshBasePageModel;

    Task PopPageModel(bool modal = false, bool animate = true);

    void RemoveFromNavigation<T>(bool removeAll = false) where T : FreshBasePageModel;
  }

  public class PageModelCoreMethods : IPageModelCoreMethods
  {
    readonly Page page;

    public PageModelCoreMethods(Page page) => this.page = page;

    public Task PushPageModel<T>(object data = null, bool modal = false, bool animate = true) where T : FreshBasePageModel
    {
      var next = FreshPageModelResolver.ResolvePageModel<T>(data);
      return modal ? page.Navigation.PushModalAsync(next, animate) : page.Navigation.PushAsync(next, animate);
    }

    public Task PopPageModel(bool modal = false, bool animate = true) => modal ? page.Navigation.PopModalAsync(animate) : page.Navigation.PopAsync(animate);

    /// <summary>Takes the pages of page model T (the newest one, or all of them) out of the navigation stack.</summary>
    public void RemoveFromNavigation<T>(bool removeAll = false) where T : FreshBasePageModel
    {
      foreach (var stacked in page.Navigation.NavigationStack.Reverse().Where(p => p.BindingContext is T).ToList())
      {
        page.Navigation.RemovePage(stacked);
        if (!removeAll)
          break;
      }
    }
  }
}
