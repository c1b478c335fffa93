using System.ComponentModel;

namespace Elnera.ViewModels
{
    /// <summary>
    /// Base of the bound view models: raises PropertyChanged for the name a setter passes.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
