namespace JaldeMex.Asb.Deployment.Configurator.Common
{
    using System;
    using System.Collections;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using IWWPluginInterfaces;

    /// <summary>
    /// Base of a configurator wizard: the steps, the selected page and the feature status, with the
    /// log lines handed on to the feature logger.
    /// </summary>
    public abstract class BaseWizardViewModel : INotifyPropertyChanged, INotifyDataErrorInfo
    {
        private readonly IWWFeatureLogger logger;
        private int selectedPageIndex;
        private StatusEnum status;
        private bool enableConfigurationOptions;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseWizardViewModel"/> class.
        /// </summary>
        /// <param name="logger">The feature logger that receives every log line.</param>
        protected BaseWizardViewModel(IWWFeatureLogger logger)
        {
            this.logger = logger;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Gets the names of the wizard's pages.
        /// </summary>
        public abstract ObservableCollection<string> Steps { get; }

        /// <summary>
        /// Gets, for each page, whether it is the selected one.
        /// </summary>
        public abstract ObservableCollection<bool> IsPageSelected { get; }

        /// <summary>
        /// Gets or sets the selected page. A move that OnPageChanging refuses leaves the page as it
        /// is; SkipPages may move the target past pages that have nothing to configure.
        /// </summary>
        public int SelectedPageIndex
        {
            get
            {
                return this.selectedPageIndex;
            }

            set
            {
                if (value == this.selectedPageIndex)
                {
                    return;
                }

                if (!this.OnPageChanging(value > this.selectedPageIndex))
                {
                    // Tells a bound view that the page stays where it was.
                    this.OnPropertyChanged("SelectedPageIndex");
                    return;
                }

                var target = this.SkipPages(value);
                this.IsPageSelected[this.selectedPageIndex] = false;
                this.IsPageSelected[target] = true;
                this.selectedPageIndex = target;
                this.OnPropertyChanged("SelectedPageIndex");
                this.OnPageChanged();
            }
        }

        /// <summary>
        /// Gets the number of pages.
        /// </summary>
        public int PageCount
        {
            get { return this.Steps.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether the model has been initialized.
        /// </summary>
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Gets or sets the status of the feature.
        /// </summary>
        public StatusEnum Status
        {
            get
            {
                return this.status;
            }

            set
            {
                this.status = value;
                this.OnPropertyChanged("Status");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the configuration options are enabled, and so
        /// validated.
        /// </summary>
        public bool EnableConfigurationOptions
        {
            get
            {
                return this.enableConfigurationOptions;
            }

            set
            {
                this.enableConfigurationOptions = value;
                this.OnPropertyChanged("EnableConfigurationOptions");
            }
        }

        public virtual bool HasErrors
        {
            get { return false; }
        }

        /// <summary>
        /// Initializes the model once, then logs the service status warning.
        /// </summary>
        public void Initialize()
        {
            if (this.IsInitialized)
            {
                return;
            }

            this.InitializeModel();
            this.IsInitialized = true;
            this.LogServiceStatusWarning();
        }

        public virtual IEnumerable GetErrors(string propertyName)
        {
            return Enumerable.Empty<string>();
        }

        protected abstract void InitializeModel();

        protected virtual bool OnPageChanging(bool nextPage)
        {
            return true;
        }

        protected virtual void OnPageChanged()
        {
        }

        protected virtual int SkipPages(int pageIndex)
        {
            return pageIndex;
        }

        protected virtual void LogServiceStatusWarning()
        {
        }

        protected void LogMessage(string longMessage, string shortMessage, string action)
        {
            this.LogMessage(longMessage, shortMessage, action, MessageType.Info);
        }

        protected void LogMessage(string longMessage, string shortMessage, string action, string messageType)
        {
            this.logger.WriteLine(longMessage, shortMessage, action, messageType);
        }

        /// <summary>
        /// Raises PropertyChanged, and ErrorsChanged so that a bound view asks GetErrors again.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            var propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

            var errorsChanged = this.ErrorsChanged;
            if (errorsChanged != null)
            {
                errorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }
    }
}
