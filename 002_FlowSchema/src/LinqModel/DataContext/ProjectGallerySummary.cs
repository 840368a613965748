/*
 * Holds one project gallery's summary for display: its names, URL, image and pose counts, and the
 * order data fetched for it. Setting NewOnlineOrders or YearbookPoseCount raises change
 * notifications for the computed flags ShowGetOrderButton and ShowBlankLabel, so a bound view
 * reads them again. ShowDoneLabel is the only flag stored as set. The plain auto-properties raise
 * no notifications.
 */
using System;
using System.Collections.Generic;
using Flow.Lib;

namespace Flow.Schema.LinqModel.DataContext
{
    public class ProjectGallerySummary : NotifyPropertyBase
    {
        public string ProjectName { get; set; }
        public string GalleryName { get; set; }
        public FlowProject FlowProject { get; set; }
        public int OnlineImageCount { get; set; }
        public string GalleryURL { get; set; }
        public int YearbookPoses { get; set; }
        public string EventID { get; set; }

        /// <summary>
        /// This is a cache that the ShowBlankLabel getter overwrites on every read.
        /// </summary>
        private Boolean _showBlankLabel = true;

        /// <summary>
        /// YearbookPoseCount is not set here and stays 0, and it is separate from YearbookPoses.
        /// </summary>
        public ProjectGallerySummary(string projName, string galleryName, FlowProject flowProject, string galleryURL, int yearbookPoses, int onlineImageCount, string eventID)
        {
            this.ProjectName = projName;
            this.GalleryName = galleryName;
            this.GalleryURL = galleryURL;
            this.FlowProject = flowProject;
            this.OnlineImageCount = onlineImageCount;
            this.YearbookPoses = yearbookPoses;
            this.EventID = eventID;
        }

        private int _newOnlineOrders = 0;
        /// <summary>
        /// Every flag that depends on this count is announced, because ShowGetOrderButton and
        /// ShowBlankLabel are computed only when they are read.
        /// </summary>
        public int NewOnlineOrders
        {
			get { return _newOnlineOrders; }
			set 
			{ 
				_newOnlineOrders = value;
				// This notifies through SendPropertyChanged from NotifyPropertyBase, which this
				// class extends.
				SendPropertyChanged("ShowBlankLabel");
				SendPropertyChanged("ShowGetOrderButton");
				SendPropertyChanged("NewOnlineOrders");
				SendPropertyChanged("YearbookPoseCount");
				SendPropertyChanged("ShowDoneLabel");
			}
        }

        public List<FlowMaster.IQOrder> newOrders { get; set; }
        public List<int> knownOrderIDs { get; set; }
        public List<string> knownYB1ImageNames { get; set; }
        public List<string> knownYB2ImageNames { get; set; }

        private int _yearbookPoseCount = 0;
        /// <summary>
        /// This raises the same set of notifications as NewOnlineOrders, because both counts feed
        /// the button flag.
        /// </summary>
        public int YearbookPoseCount
        {
			get { return _yearbookPoseCount; }
			set 
			{ 
				_yearbookPoseCount = value;
				SendPropertyChanged("ShowBlankLabel");
				SendPropertyChanged("ShowGetOrderButton");
				SendPropertyChanged("NewOnlineOrders");
				SendPropertyChanged("YearbookPoseCount");
				SendPropertyChanged("ShowDoneLabel");
			}
        }
        public List<string> YBPoseList1 { get; set; }
        public List<string> YBPoseList2 { get; set; }

        private bool _showGetOrderButton = false;
        /// <summary>
        /// The getter recomputes the value from the two counts, so a value assigned through the
        /// setter is replaced on the next read.
        /// </summary>
        public bool ShowGetOrderButton
        {
			get 
			{
                // For example, 0 new orders and 2 yearbook poses give a total of 2, which shows
                // the button.
                if (NewOnlineOrders + YearbookPoseCount > 0)
                    _showGetOrderButton = true;
                else
                    _showGetOrderButton = false;

                return _showGetOrderButton; 
			}
			// Assigning here only raises the notifications, because the getter ignores the stored
			// value.
			set 
			{ 
				_showGetOrderButton = value;
				SendPropertyChanged("ShowGetOrderButton");
				SendPropertyChanged("ShowDoneLabel");
			}
        }

        private Boolean _showDoneLabel = false;
        /// <summary>
        /// This flag is stored as set and the getter does not derive it.
        /// </summary>
        public Boolean ShowDoneLabel
        {
            get { return _showDoneLabel; }
            set 
			{ 
				_showDoneLabel = value;
				SendPropertyChanged("ShowBlankLabel");
				SendPropertyChanged("ShowDoneLabel");
			}
        }

        /// <summary>
        /// This is the blank state shown when neither the done label nor the order button applies.
        /// For example, 0 orders, 0 poses and no done label give true.
        /// </summary>
        public Boolean ShowBlankLabel
        {
            get 
            {
                if (ShowDoneLabel == false && ShowGetOrderButton == false)
                    _showBlankLabel = true;
                else
                    _showBlankLabel = false;

                return _showBlankLabel; 
            }
        }
    }
}
