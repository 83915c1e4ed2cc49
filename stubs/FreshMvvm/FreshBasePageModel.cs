/*
 * Stand-in for FreshMvvm's page-model base (the package is not served). The resolver gives each page
 * model its page (CurrentPage) and navigation (CoreMethods), hands it the push data through Init and
 * forwards the page's Appearing/Disappearing to ViewIsAppearing/ViewIsDisappearing.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace FreshMvvm
{
  public abstract class FreshBasePageModel : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    public IPageModelCoreMethods CoreMethods { get; set; }

    public Page CurrentPage { get; set; }

    public virtual void Init(object initData)
    {
    }

    protected virtual void ViewIsAppearing(object sender, EventArgs e)
    {
    }

    protected virtual void ViewIsDisappearing(object sender, EventArgs e)
    {
    }

    protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    internal void WireEvents(Page page)
    {
      page.Appearing += (sender, e) => ViewIsAppearing(sender, e);
      page.Disappearing += (sender, e) => ViewIsDisappearing(sender, e);
    }
  }
}
