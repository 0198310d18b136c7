using System.ComponentModel;

namespace Melvitia.Setup.Common.MVVM
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for bindings.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
