using System;
using System.ComponentModel;

namespace Fennovan.JalsaVel.ViewModels
{
    /// <summary>
    /// Base of the view models: keeps the locator that created it and raises property change
    /// notices for bindings.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        private readonly ViewModelLocator m_locator;
        private readonly bool m_throwOnInvalidPropertyName;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The locator gives access to the other view models.
        /// </summary>
        protected ViewModelLocator Locator
        {
            get { return m_locator; }
        }

        public ViewModelBase(ViewModelLocator locator)
            : this(locator, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ViewModelBase class.
        /// </summary>
        /// <param name="throwOnInvalidPropertyName">Whether a notice for a name that is not a
        ///     property of this object throws instead of being raised.</param>
        public ViewModelBase(ViewModelLocator locator, bool throwOnInvalidPropertyName)
        {
            m_locator = locator;
            m_throwOnInvalidPropertyName = throwOnInvalidPropertyName;
        }

        /// <summary>
        /// Raises PropertyChanged on the calling thread; callers on worker threads go through the
        /// dispatcher first.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (m_throwOnInvalidPropertyName && TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                throw new ArgumentException("Invalid property name: " + propertyName, "propertyName");
            }

            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
