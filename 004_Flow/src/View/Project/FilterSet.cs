namespace Flow.View.Project
{
    using System;

    /// <summary>
    /// Binder class to glue the "Filter Images" dialog view to the underlying data representation, i.e. ProjectImageCollection.
    /// </summary>
    public class FilterSet
    {
        /// <summary>
        /// Gets or sets the index.
        /// </summary>
        /// <value>
        /// The index.
        /// </value>
        public int index { get; set; }
        /// <summary>
        /// Gets or sets the filter.
        /// </summary>
        /// <value>
        /// The filter.
        /// </value>
        public string filter { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [show field search].
        /// </summary>
        /// <value>
        /// <c>true</c> if [show field search]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowFieldSearch { get; set; }
        /// <summary>
        /// Gets or sets the search field.
        /// </summary>
        /// <value>
        /// The search field.
        /// </value>
        public string searchField { get; set; }
        /// <summary>
        /// Gets or sets the search text.
        /// </summary>
        /// <value>
        /// The search text.
        /// </value>
        public string searchText { get; set; }

        /// <summary>
        /// Gets or sets the begin date.
        /// </summary>
        /// <value>
        /// The begin date.
        /// </value>
        public DateTime beginDate { get; set; }
        /// <summary>
        /// Gets or sets the end date.
        /// </summary>
        /// <value>
        /// The end date.
        /// </value>
        public DateTime endDate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [show gap input].
        /// </summary>
        /// <value>
        /// <c>true</c> if [show gap input]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowGapInput { get; set; }
        /// <summary>
        /// Gets or sets the time gap setting.
        /// </summary>
        /// <value>
        /// The time gap setting.
        /// </value>
        public string TimeGapSetting { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [show image time stamp fields].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show image time stamp fields]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowImageTimeStampFields { get; set; }
        /// <summary>
        /// Gets or sets the image filter before date.
        /// </summary>
        /// <value>
        /// The image filter before date.
        /// </value>
        public DateTime? ImageFilterBeforeDate { get; set; }
        /// <summary>
        /// Gets or sets the image filter after date.
        /// </summary>
        /// <value>
        /// The image filter after date.
        /// </value>
        public DateTime? ImageFilterAfterDate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [before date checked].
        /// </summary>
        /// <value>
        /// <c>true</c> if [before date checked]; otherwise, <c>false</c>.
        /// </value>
        public bool beforeDateChecked { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [after date checked].
        /// </summary>
        /// <value>
        /// <c>true</c> if [after date checked]; otherwise, <c>false</c>.
        /// </value>
        public bool afterDateChecked { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [show filter by photographer].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show filter by photographer]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowFilterByPhotographer { get; set; }
        /// <summary>
        /// Gets or sets the filtered photographer.
        /// </summary>
        /// <value>
        /// The filtered photographer.
        /// </value>
        public string FilteredPhotographer { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FilterSet"/> class.
        /// </summary>
        /// <param name="i">The i.</param>
        /// <param name="f">The f.</param>
        public FilterSet(int i, string f)
        {
            // Stores the caller's values unchanged; no range check is made on the index, and a
            // null filter is accepted.
            this.index = i;
            this.filter = f;
            // Starts with the time-gap input hidden. The other Show flags keep the bool default of
            // false, and the date properties keep their defaults, DateTime.MinValue or null, until
            // a caller sets them.
            this.ShowGapInput = false;
        }

    }
}
