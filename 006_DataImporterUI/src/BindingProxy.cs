/*
 * Holds one object in the Data dependency property. Because it derives from Freezable, it can sit
 * in a resource dictionary and be used as a binding source or target like any other dependency
 * object.
 */
using System.Windows;

namespace DataImporterUI
{
    public class BindingProxy : Freezable
    {
        #region Overrides of Freezable

        /// <summary>
        /// Freezable calls this when it clones or freezes a copy. The fresh proxy's Data starts at
        /// the registered default of null until the base clone logic copies values into it.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }
        #endregion

        #region Properties

        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }
        #endregion

        #region DataProperty

        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));

        #endregion
    }
}
