/*
 * Adds constructors and helpers to the order product option entity. Two constructors fill the
 * option group key, label and resource URL from a catalog option or an option group; only the
 * group constructor picks a default option. NordaTiaOptionPkDisplay maps a null option key to -1
 * and back, and Clone copies only the stored keys, label and Map.
 */
using Flow.Lib.Helpers;
using System;

namespace Flow.Schema.LinqModel.DataContext
{
    public partial class OrderProductOption
    {
        private static System.ComponentModel.PropertyChangingEventArgs emptyChangingEventArgs = new System.ComponentModel.PropertyChangingEventArgs(String.Empty);

        #region Constructors

        /// <summary>
        /// The option key stays null here, so NordaTiaOptionPkDisplay reads -1.
        /// </summary>
        public OrderProductOption(NordaTiaCatalogOption op)
            : this()
        {
            this.NordaTiaOptionGroupPk = op.NordaTiaCatalogOptionGroupPk;
            this.OptionGroupLabel = op.Label;
            this.OptionGroupResourceURL = op.ResourceURL;
        }

        public OrderProductOption(NordaTiaOptionGroup optionGroup)
            : this()
        {
            this.NordaTiaOptionGroupPk = optionGroup.PrimaryKey.Value;
            this.OptionGroupLabel = optionGroup.Label;
            this.OptionGroupResourceURL = optionGroup.ResourceURL;
            this.OptionGroupIsMandatory = optionGroup.IsMandatory;

            // Add Defaults
            foreach (NordaTiaOption catalogOption in optionGroup.OptionList)
            {
                // Only the first option marked default is applied, through the Display setter. If
                // none is marked, the option key stays null.
                if (catalogOption.IsDefault == true)
                {
                    NordaTiaOptionPkDisplay = Convert.ToInt32(catalogOption.PrimaryKey);
                    return;
                }
            }
        }

        #endregion Constructors

        internal Guid OrderProductGuid { get; set; }

        public string OptionGroupResourceURL { get; internal set; }

        public string NordaTiaOptionPkPadded
        {
            get
            {
                // A null key pads as 0.
                return NordaTiaOptionPk.GetValueOrDefault().ZeroPad(8);
            }
        }

        internal OrderProductOption Clone()
        {
            // OptionGroupResourceURL, OptionGroupIsMandatory, OrderProductID and the OrderProduct
            // link are left unset on the copy.
            return new OrderProductOption()
            {
                NordaTiaOptionGroupPk = this.NordaTiaOptionGroupPk,
                NordaTiaOptionPk = this.NordaTiaOptionPk,
                OptionGroupLabel = this.OptionGroupLabel,
                Map = this.Map,
            };
        }

        private bool OptionGroupIsMandatory { get; set; }

        /// <summary>
        /// Returns <c>-1</c> to indicate the option is null
        /// </summary>
        public int NordaTiaOptionPkDisplay
        {
            get
            {
                // For example, null gives -1 and 42 gives 42.
                if (NordaTiaOptionPk == null)
                {
                    return -1;
                }
                return (int)NordaTiaOptionPk;
            }
            set
            {
                    // -1 is the sentinel for no option, so a real key of -1 cannot be stored. This
                    // raises only the Display change; the NordaTiaOptionPk setter raises its own.
                    NordaTiaOptionPk = (value == -1) ? (int?)null : value;
                    this.SendPropertyChanged("NordaTiaOptionPkDisplay");
            }
        }
    }
}
