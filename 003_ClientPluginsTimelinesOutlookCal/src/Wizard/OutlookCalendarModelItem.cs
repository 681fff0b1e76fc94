namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    using System.ComponentModel;

    /// <summary>
    /// The model item for Outlook Calendar
    /// </summary>
    public class OutlookCalendarModelItem : INotifyPropertyChanged
    {
        private bool isChecked;

        private OutlookCalendarFolder outlookCalendarFolder;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// Gets or sets a value indicating whether this instance is checked.
        /// </summary>
        /// <value><c>true</c> if this instance is checked; otherwise, <c>false</c>.</value>
        public bool IsChecked
        {
            get => this.isChecked;
            set
            {
                // Setting the same value returns early, so bindings get no redundant notice and
                // two-way updates cannot loop.
                if (this.isChecked == value)
                {
                    return;
                }

                this.isChecked = value;
                this.OnPropertyChanged(nameof(this.IsChecked));
            }
        }

        /// <summary>
        /// Gets or sets the outlook calendar folder.
        /// </summary>
        /// <value>The outlook calendar folder.</value>
        public OutlookCalendarFolder OutlookCalendarFolder
        {
            get => this.outlookCalendarFolder;
            set
            {
                // A reference comparison, so an equal-looking but distinct folder instance still
                // replaces the old one and raises a change notice.
                if (this.outlookCalendarFolder == value)
                {
                    return;
                }

                this.outlookCalendarFolder = value;
                this.OnPropertyChanged(nameof(this.OutlookCalendarFolder));
            }
        }

        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // PropertyChanged starts with an empty delegate, so raising it without subscribers
            // never throws a null reference.
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
