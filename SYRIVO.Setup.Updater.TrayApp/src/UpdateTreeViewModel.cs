using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SYRIVO.Helper.WPF;
using SYRIVO.Setup.Updater.Data;

namespace SYRIVO.Setup.Updater.TrayApp
{
    /// <summary>
    /// A tree of the controller's updates: one node per bundle with its descendants and one per
    /// product with its patches. CreateTreeViewModel rebuilds it from the controller's Updates and
    /// must run on the UI thread.
    /// </summary>
    public abstract class UpdateTreeViewModel : ViewModelBase
    {
        private readonly ViewController _viewController;
        private readonly ObservableCollection<UpdateTreeItemViewModel> _items = new ObservableCollection<UpdateTreeItemViewModel>();

        protected UpdateTreeViewModel(ViewController viewController)
        {
            _viewController = viewController;
        }

        public ObservableCollection<UpdateTreeItemViewModel> Items
        {
            get { return _items; }
        }

        public void CreateTreeViewModel()
        {
            _items.Clear();
            UpdateInstallationCollection updates = _viewController.Controller.Updates;
            foreach (BundleInstallation bundle in updates.BundleInstallations)
            {
                _items.Add(new UpdateTreeItemViewModel(bundle.BundleToInstall.DisplayName,
                    bundle.Descendants.Select(descendant => descendant.BundleToInstall.DisplayName)));
            }
            foreach (ProductInstallation product in updates.ProductInstallations)
            {
                _items.Add(new UpdateTreeItemViewModel(product.ProductToUpdate.DisplayName,
                    product.PatchInstallations.Select(patch => patch.PatchToInstall.DisplayName)));
            }
        }
    }

    /// <summary>
    /// The updates found by the last search.
    /// </summary>
    public class UpdatesAvailableViewModel : UpdateTreeViewModel
    {
        public UpdatesAvailableViewModel(ViewController viewController) : base(viewController)
        {
        }
    }

    /// <summary>
    /// The downloaded updates waiting for installation.
    /// </summary>
    public class ReadyToInstallViewModel : UpdateTreeViewModel
    {
        public ReadyToInstallViewModel(ViewController viewController) : base(viewController)
        {
        }
    }

    /// <summary>
    /// One node of an update tree: a bundle or product and the names below it.
    /// </summary>
    public class UpdateTreeItemViewModel : ViewModelBase
    {
        private readonly ReadOnlyCollection<UpdateTreeItemViewModel> _children;

        public UpdateTreeItemViewModel(string displayName, IEnumerable<string> childNames)
        {
            DisplayName = displayName;
            _children = new ReadOnlyCollection<UpdateTreeItemViewModel>(
                childNames.Select(name => new UpdateTreeItemViewModel(name, Enumerable.Empty<string>())).ToList());
        }

        public ReadOnlyCollection<UpdateTreeItemViewModel> Children
        {
            get { return _children; }
        }
    }
}
