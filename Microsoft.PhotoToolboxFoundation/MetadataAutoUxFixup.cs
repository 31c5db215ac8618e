using Microsoft.ImageMetadata;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Collections;
using System.Reflection;

namespace Microsoft.PhotoToolboxFoundation
{
    /// <summary>
    /// Binds one named control on a data pane to one metadata item of the active policy. Created by
    /// load from a UxBinding element, then resolved against the pane by fixReferences once the
    /// pane's controls exist.
    /// </summary>
    public class MetadataAutoUxFixup
    {
        // MUST be consistent with mapping constants below
        public const int AUTO_SAVE = 0x1;
        public const int AUTO_FILL = 0x2;
        /// <summary>
        /// AUTO_DATA is the default, so a binding with no AutoFill attribute is both filled from
        /// and saved to the images. "SaveOnly", "FillOnly" and "None" map to AUTO_SAVE, AUTO_FILL
        /// and 0.
        /// </summary>
        public const int AUTO_DATA = AUTO_SAVE | AUTO_FILL;
        public const int TYPE_TEXTBLOCK = 0x0;
        public const int TYPE_COMBOBOX = 0x1;
        public const int TYPE_TEXTBOX = 0x2;
        public const int TYPE_DATEPICKER = 0x3;
        public const int TYPE_RATING = 0x4;
        /// <summary>
        /// Count of the control type codes above; the codes run from 0 to 4 with no gaps.
        /// </summary>
        protected const int TYPE_CONTROLS = 0x5;

        protected const int CONTEXT_POLICYONLY = 0x0;
        protected const int CONTEXT_CONTROL = CONTEXT_POLICYONLY + 0x1;

        /// <summary>
        /// Shared by every fixup. setPolicy must run before load, policyChanged or
        /// findFromMetadataTag, because those call policy.getTagIndex directly.
        /// </summary>
        protected static MetadataPolicy policy = null;

        protected const int CTRL_STATUS_DISABLE = -0x1;
        protected const int CTRL_STATUS_SAME = 0x0;
        protected const int CTRL_STATUS_ENABLE = 0x1;
        /// <summary>
        /// This string is also used as a value in its own right: oneOfMany returns it for text
        /// controls, and the save path compares against it to avoid writing it back to images.
        /// </summary>
        protected static string multipleValuesText = "<Multiple Values>";

        FrameworkElement control;
        string controlName;
        bool mruDriver = false;
        MruListString mruList;
        Dictionary<string, string> itemsList;
        /// <summary>
        /// Set while setValueToControl changes the combo box selection, so the SelectionChanged
        /// handler does not clean out the synthesized items that were just added.
        /// </summary>
        bool inItemsListInitForImg = false;

        /// <summary>
        /// -1 means there is no policy item. finalLoad skips binding such fixups and
        /// saveDataAndState returns early for them.
        /// </summary>
        int metadataItemIdx = -0x1;
        string metadataItemName = "";
        int controlTypeIdx = -1;
        int autoFill = AUTO_DATA;
        string invalidValueKey = string.Empty;
        string nullKey = string.Empty;
        string invalidDictionaryItemDisplay = string.Empty;
        string nullDictionaryItemDisplay = string.Empty;

        /// <summary>
        /// Finds the control by name under the pane and records its type code. If the control is of
        /// none of the known types, controlTypeIdx stays -1, and setValueToControl then sets
        /// nothing.
        /// </summary>
        internal void fixReferences(FrameworkElement pane)
        {
            this.control = (FrameworkElement)TreeUtilities.findLogicalChildByName(pane, controlName);

            if (this.control is TextBlock)
            {
                controlTypeIdx = TYPE_TEXTBLOCK;
            }
            else if (this.control is ComboBox)
            {
                controlTypeIdx = TYPE_COMBOBOX;
            }
            else if (this.control is System.Windows.Controls.TextBox)
            {
                controlTypeIdx = TYPE_TEXTBOX;
            }
            else if (this.control is PTDatePicker)
            {
                controlTypeIdx = TYPE_DATEPICKER;
            }
            else if (this.control is PTRating)
            {
                controlTypeIdx = TYPE_RATING;
            }

            // The dictionary maps stored codes to display strings. Only a TextBlock or ComboBox
            // makes use of it.
            if (this.itemsList != null)
            {
                switch (controlTypeIdx)
                {
                    /*
                     * TextBlocks are only supported with dictionary semantics. Therefore there is a
                     * dictionary for every Metadata value in use - but only a single reverse lookup is
                     * needed for display.
                     */
                    case TYPE_TEXTBLOCK:
                        TextBlock textBlockDictControl = (TextBlock)this.control;
                        textBlockDictControl.IsEnabled = false;
                        break;

                    case TYPE_COMBOBOX:
                        ComboBox comboBoxDictControl = (ComboBox)this.control;
                        // The combo box is made non-editable so that the user can only pick
                        // display strings from the dictionary, which the save path maps back to
                        // keys.
                        comboBoxDictControl.IsEditable = false;
                        comboBoxDictControl.SelectionChanged += new SelectionChangedEventHandler(dictionaryBasedComboBox_SelectionChanged);

                        // Items are added in the dictionary's key order. The handler is attached
                        // before the items are added, which is safe because no selection change
                        // happens yet.
                        foreach (string key in this.itemsList.Keys)
                        {
                            string value;
                            this.itemsList.TryGetValue(key, out value);

                            comboBoxDictControl.Items.Add(value);
                        }
                        break;
                }
            }
        }


        // Control Management

        void enableDisableControl(int controlStatus)
        {
            // A TextBlock has no read-only state and is never changed here. A date picker, and any
            // other type, falls to the default case, which toggles IsEnabled instead.
            switch (controlTypeIdx)
            {
                case TYPE_COMBOBOX:
                    {
                        if (controlStatus == CTRL_STATUS_DISABLE)
                        {
                            ((ComboBox)this.control).IsReadOnly = true;
                        }
                        else if (controlStatus == CTRL_STATUS_ENABLE)
                        {
                            ((ComboBox)this.control).IsReadOnly = false;
                        }
                        break;
                    }
                case TYPE_TEXTBOX:
                    {
                        if (controlStatus == CTRL_STATUS_DISABLE)
                        {
                            ((System.Windows.Controls.TextBox)this.control).IsReadOnly = true;
                        }
                        else if (controlStatus == CTRL_STATUS_ENABLE)
                        {
                            ((System.Windows.Controls.TextBox)this.control).IsReadOnly = false;
                        }
                        break;
                    }
                case TYPE_RATING:
                    {
                        if (controlStatus == CTRL_STATUS_DISABLE)
                        {
                            ((PTRating)this.control).ReadOnly = true;
                        }
                        else if (controlStatus == CTRL_STATUS_ENABLE)
                        {
                            ((PTRating)this.control).ReadOnly = false;
                        }
                        break;
                    }
                case TYPE_TEXTBLOCK:
                    {
                        break;
                    }
                default:
                    {
                        if (controlStatus == CTRL_STATUS_DISABLE)
                        {
                            ((System.Windows.Controls.Control)this.control).IsEnabled = false;
                        }
                        else if (controlStatus == CTRL_STATUS_ENABLE)
                        {
                            ((System.Windows.Controls.Control)this.control).IsEnabled = true;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Shows a value in the control and then applies controlStatus. CTRL_STATUS_SAME leaves the
        /// read-only or enabled state as it is.
        /// </summary>
        void setValueToControl(object obj, int controlStatus)
        {
            // A null value becomes "" for the text controls. The rating and date cases below still
            // look at obj itself, not at this string.
            string value = (obj == null) ? String.Empty : obj.ToString();

            switch (controlTypeIdx)
            {
                case TYPE_COMBOBOX:
                    {
                        ComboBox comboBoxControl = (ComboBox)this.control;
                        if (itemsList == null)
                        {
                            if (comboBoxControl.IsEditable)
                            {
                                comboBoxControl.Text = value;
                            }
                            else
                            {
                                comboBoxControl.SelectedItem = value;
                            }
                        }
                        else
                        {
                            // We are in mode where a dictionary exists, we check circleja in the
                            // same order the rest of the UX code does.

                            // Clean out any synthesized combobox items that might be there from a previous
                            // move across the image group. This sure seems screwy to have to do this here.
                            cleanDictionaryBasedComboBox();

                            // SUPRESS VISUAL EFFECTS OF Combo.SelectedItemChanged
                            inItemsListInitForImg = true;

                            // First, the simple and expected case. The value has a key and therefore
                            // a presentation value (e.g. creation of a new image)
                            string ccDictValue;
                            // Lookup order: a known code first, then empty or null, then the
                            // multiple-values marker, then anything else counts as invalid. A code
                            // equal to the marker text would therefore resolve through the
                            // dictionary.
                            if (itemsList.TryGetValue(value, out ccDictValue))
                            {
                                comboBoxControl.SelectedItem = ccDictValue;
                            }
                            // No metadata value - the key is either the string with no characters in it ( "")
                            // Or the "more generic" null could be in use - or something else. The latter two
                            // are quite possible (non-ImageMageProxy oriented callers, for example). Use a 
                            // UX item derived as a fallback if one does not exist in the Dictionary
                            else if (string.IsNullOrEmpty(value))
                            {
                                // Another dictionary entry has provided an explict mapping for a null or ""
                                // value (e.g. a more standard value exists in the dictionary)
                                if (!string.IsNullOrEmpty(nullKey))
                                {
                                    // nullKey is a dictionary code whose display string stands in
                                    // for a missing value. Its display string is already in Items,
                                    // so selecting it needs no added item.
                                    comboBoxControl.SelectedItem = itemsList[nullKey];
                                }
                                else
                                {
                                    // Null or "" value passesd, but not replacement dictionary value exists
                                    // Use the XAML provided display item
                                    comboBoxControl.Items.Add(nullDictionaryItemDisplay);
                                    // The added item is synthetic and is removed again by
                                    // cleanDictionaryBasedComboBox on the next present or on a
                                    // user selection.
                                    comboBoxControl.SelectedItem = nullDictionaryItemDisplay;
                                }
                            }
                            // Multiple images are loaded, have different sparse values, and the "Multiple Values"
                            // semantic is enabled.
                            else if (MetadataAutoUxFixup.multipleValuesText.CompareTo(value) == 0)
                            {
                                comboBoxControl.Items.Add(MetadataAutoUxFixup.multipleValuesText);
                                comboBoxControl.SelectedItem = MetadataAutoUxFixup.multipleValuesText;
                            }
                            else
                            {
                                // Garbage value present in metatada
                                // A garbage value is mapped to non-garbage in the dictionary
                                if (!string.IsNullOrEmpty(invalidValueKey))
                                {
                                    // invalidValueKey names the dictionary entry whose display is
                                    // used for any value that has no mapping.
                                    comboBoxControl.SelectedItem = itemsList[invalidValueKey];
                                }
                                else
                                {
                                    // See notes for nullDictionaryItemDisplay.
                                    comboBoxControl.Items.Add(invalidDictionaryItemDisplay);
                                    comboBoxControl.SelectedItem = invalidDictionaryItemDisplay;
                                }
                            }

                            // RESTORE VISUAL EFFECTS OF Combo.SelectedItemChanged
                            inItemsListInitForImg = false;
                        }

                        break;
                    }
                case TYPE_TEXTBLOCK:
                    {
                        TextBlock textBlockControl = (TextBlock)this.control;
                        if (itemsList == null)
                        {
                            textBlockControl.Text = value;
                        }
                        else
                        {
                            // We are in mode where a dictionary exists, we check circleja in the
                            // same order the rest of the UX code does.

                            // First, the simple and expected case. The value has a key and therefore
                            // a presentation value (e.g. creation of a new image)
                            string ccDictValue;
                            if (itemsList.TryGetValue(value, out ccDictValue))
                            {
                                textBlockControl.Text = ccDictValue;
                            }
                            // No metadata value - the key is either the string with no characters in it ( "")
                            // Or the "more generic" null could be in use - or something else. The latter two
                            // are quite possible (non-ImageMageProxy oriented callers, for example). Use a 
                            // UX item derived as a fallback if one does not exist in the Dictionary
                            else if (string.IsNullOrEmpty(value))
                            {
                                // Another dictionary entry has provided an explict mapping for a null or ""
                                // value (e.g. a more standard value exists in the dictionary)
                                if (!String.IsNullOrEmpty(this.nullKey))
                                {
                                    textBlockControl.Text = itemsList[this.nullKey];
                                }
                                else
                                {
                                    // Null or "" value passesd, but not replacement dictionary value exists
                                    // Use the XAML provided display item
                                    textBlockControl.Text = nullDictionaryItemDisplay;
                                }
                            }
                            // Multiple images are loaded, have different sparse values, and the "Multiple Values"
                            // semantic is enabled.
                            else if (MetadataAutoUxFixup.multipleValuesText.CompareTo(value) == 0)
                            {
                                textBlockControl.Text = MetadataAutoUxFixup.multipleValuesText;
                            }
                            else
                            {
                                // Garbage value present in metatada
                                // A garbage value is mapped to non-garbage in the dictionary
                                if (!String.IsNullOrEmpty(this.invalidValueKey))
                                {
                                    textBlockControl.Text = itemsList[this.invalidValueKey];
                                }
                                else
                                {
                                    // See notes for nullDictionaryItemDisplay.
                                    textBlockControl.Text = invalidDictionaryItemDisplay;
                                }
                            }
                        }

                        break;
                    }
                case TYPE_TEXTBOX:
                    {
                        ((System.Windows.Controls.TextBox)this.control).Text = value;
                        break;
                    }
                case TYPE_RATING:
                    {
                        // Ratings use an integer INSTEAD of a value, following semantics expected by the rest of
                        // the policy code (which does not abstract this for this data type).
                        if (obj == null)
                        {
                            // A missing rating is shown as 0 stars, the same value
                            // nullRepresentation gives for ratings.
                            obj = 0;
                        }

                        ((PTRating)this.control).Value = (int)obj;
                        break;
                    }
                case TYPE_DATEPICKER:
                    {
                        ((PTDatePicker)this.control).Value = null;
                        // The date picker is cleared first, so a null value leaves it empty
                        // instead of keeping the previous image's date.
                        if (obj != null)
                        {
                            ((PTDatePicker)this.control).Value = (DateTime)obj;
                        }
                        break;
                    }
                default:
                    {
                        // An unknown control type is neither filled nor has its enabled state
                        // changed.
                        return;
                    }
            }

            enableDisableControl(controlStatus);
        }

        public void autoPresentData(Collection<ToolboxImageFileProxy> images)
        {
            // Without AUTO_FILL the control's content is left as it is; only its writable state
            // follows the images.
            if ((autoFill & AUTO_FILL) == 0)
            {
                enableDisableControl(ToolboxImageFileProxy.imagesWriteable(images));
            }
            else
            {
                presentData(images);
            }
        }

        public void presentData(Collection<ToolboxImageFileProxy> images)
        {
            // With no images loaded, the control shows the empty value for its type and is
            // disabled.
            if (images.Count == 0)
            {
                // Show control disabled with nothing in it (selection of a pane but no images loaded)
                setValueToControl(nullRepresentation(controlTypeIdx), CTRL_STATUS_DISABLE);
            }
            else
            {
                // Passing true for standardMultipleMessage means a mixed selection shows the
                // multiple-values marker, or 0 or DateTime.MinValue for ratings and dates.
                setValueToControl(oneOfMany(images, true, this.controlTypeIdx, this.metadataItemIdx), ToolboxImageFileProxy.imagesWriteable(images));
            }
        }

        /// <summary>
        /// Writes the control's value back. With values non-null it only collects tag name to value
        /// pairs, and images are not touched. With values null it writes into each writable image
        /// and may push onto the MRU list.
        /// </summary>
        public void saveDataAndState(Collection<ToolboxImageFileProxy> images, Dictionary<string, object> values)
        {
            // This really shouldn't happen
            if (metadataItemIdx == -1)
            {
                return;
            }

            if (controlTypeIdx == TYPE_TEXTBLOCK)
            {
                return;
            }

            object value = UxValue;

            // A 0 rating clears the stars of one rated image; an image without a rating has none
            // to clear, so nothing is saved. Groups are handled below.
            if (controlTypeIdx == TYPE_RATING && ((int)value) == 0 && images != null && images.Count == 1 && images[0].Data[metadataItemIdx] == null)
            {
                return;
            }
            if (images != null)
            {
                // With several images, saving the multiple-values marker would overwrite each
                // image's own value, so the save is skipped. For dates the marker is DateTime.MinValue.
                if (images.Count > 1)
                {
                    if (controlTypeIdx == TYPE_RATING)
                    {
                        // Do not dirty a image because we had the audacity
                        // to set the rating to zero (which would in fact delete a star.)..we only
                        // remove stars on a per image basis, never in an import applying against 
                        // an image group
                        if (((int)value) == 0)
                        {
                            return;
                        }
                    }
                    else if (controlTypeIdx == TYPE_DATEPICKER)
                    {
                        if (DateTime.MinValue.Equals(value))
                        {
                            return;
                        }
                    }
                    else
                    {
                        if (((string)value).CompareTo(multipleValuesText) == 0)
                        {
                            return;
                        }
                    }
                }
            }
            // A read-only text box is showing read-only images, so there is nothing to save.
            if (controlTypeIdx == TYPE_TEXTBOX)
            {
                if (((System.Windows.Controls.TextBox)this.control).IsReadOnly)
                {
                    return;
                }
            }

            if (values != null)
            {
                // The value result is interesting: if any images were dirty, we need to save the value
                // If it is a dictionary, look it up. If it is a null value, simpley pass along to the more
                // generic save may happen

                // Note, if we are caching this, empty is not empty, it is the canonical value pased as Data["keyword"] = null.
                // We need to make the object "" for the call
                if (value != null && !value.Equals(nullRepresentation(controlTypeIdx)))
                {
                    values.Add(((BaseNode)policy.getTag(metadataItemIdx)).Name, value);
                }
            }
            else
            {
                bool dirty = false;
                bool noop = false;

                // The following code is intended to prevent MRU lists from bloating with 
                // values that are not entirely valid - either Null values or dictionary translations 
                // (which also have invalid key semantics)
                // However, the same code must manage the dictionary key not being displayed in the UX (it is ".gif").
                //
                // Essentially this prevents the derived nullValues from showing up in MRUs, however, other
                // "expected" MRU entries are fine.
                //
                if (itemsList != null)
                {
                    // Maps the selected display string back to a stored code. The null display
                    // saves null. The invalid or multiple-values displays save nothing. Only a
                    // ComboBox is handled here.
                    switch (controlTypeIdx)
                    {
                        case TYPE_COMBOBOX:
                            ComboBox comboBoxControl = this.control as ComboBox;
                            // SelectedItem is expected to be a display string. A null selection
                            // would make the CompareTo calls throw.
                            string selection = (string)comboBoxControl.SelectedItem;

                            if ((!string.IsNullOrEmpty(this.nullKey) && (selection.CompareTo(this.itemsList[this.nullKey]) == 0)) ||
                                (nullDictionaryItemDisplay != null && selection.CompareTo(nullDictionaryItemDisplay) == 0))
                            {
                                value = null;
                            }
                            else if ((!string.IsNullOrEmpty(invalidValueKey) && (selection.CompareTo(this.itemsList[this.invalidValueKey]) == 0)) ||
                                    (invalidDictionaryItemDisplay != null && selection.CompareTo(invalidDictionaryItemDisplay) == 0) ||
                                    selection.CompareTo(MetadataAutoUxFixup.multipleValuesText) == 0)
                            {
                                noop = true;
                            }
                            else
                            {
                                // This is a reverse lookup by linear scan. If two codes share a
                                // display string, the first key in enumeration order wins. If
                                // nothing matches, value remains the combo box text.
                                foreach (string key in this.itemsList.Keys)
                                {
                                    if (selection.CompareTo(this.itemsList[key]) == 0)
                                    {
                                        value = key;
                                        break;
                                    }
                                }
                            }
                            break;
                    }
                }

                if (!noop)
                {
                    foreach (ToolboxImageFileProxy fileProxy in images)
                    {
                        // Read-only images are skipped, and dirty is only set by images that were
                        // actually written.
                        if (!fileProxy.ReadOnly)
                        {
                            fileProxy.Data[metadataItemIdx] = value;
                            dirty |= fileProxy.Data.Dirty(metadataItemIdx);
                        }
                    }

                    if (mruDriver)
                    {
                        if (dirty)
                        {
                            // The MRU entry takes the visible combo box text, not the mapped code,
                            // and only after at least one image changed.
                            string mruValue = ((ComboBox)this.control).Text;

                            if (!String.IsNullOrEmpty(mruValue) &&
                                mruValue.CompareTo(multipleValuesText) != 0)
                            {
                                mruList.push(mruValue);

                            }
                        }
                    }
                }
            }
        }

        public bool MruDriver
        {
            get
            {
                return mruDriver;
            }
            set
            {
                mruDriver = value;
            }
        }

        public MruListString Mru
        {
            get
            {
                return mruList;
            }
            set
            {
                // Setting Mru assumes the control is already resolved and is a ComboBox. The combo
                // box binds to the list's Stack directly, so later pushes appear in it.
                ComboBox c = (this.control as ComboBox);
                mruList = value;
                c.ItemsSource = mruList.Stack;
            }
        }

        internal int AutoFill
        {
            get
            {
                return autoFill;
            }
            set
            {
                autoFill = value;
            }
        }

        public FrameworkElement Control
        {
            get
            {
                return control;
            }
            set
            {
                control = value;
            }
        }

        public string ControlName
        {
            get
            {
                return controlName;
            }
            set
            {
                controlName = value;
            }
        }

        internal int ControlTypeIdx
        {
            get
            {
                return controlTypeIdx;
            }
            set
            {
                controlTypeIdx = value;
            }
        }

        public int MetadataItemIdx
        {
            get
            {
                return metadataItemIdx;
            }
            set
            {
                metadataItemIdx = value;
            }
        }

        public string MetadataItemName
        {
            get
            {
                return metadataItemName;
            }
            set
            {
                metadataItemName = value;
            }
        }

        public object UxValue
        {
            get
            {
                // A TextBlock, or an unknown type, reports the empty representation for its type
                // and never reports its displayed text.
                object value = nullRepresentation(controlTypeIdx);

                switch (controlTypeIdx)
                {
                    case TYPE_COMBOBOX:
                        value = ((ComboBox)this.control).Text;
                        break;
                    case TYPE_TEXTBOX:
                        value = ((System.Windows.Controls.TextBox)this.control).Text;
                        break;
                    case TYPE_DATEPICKER:
                        value = ((PTDatePicker)this.control).Value;
                        break;
                    case TYPE_RATING:
                        // Ratings use an integer INSTEAD of a value, following semantics expected by the rest of
                        // the policy code (which does not abstract this for this data type).
                        value = ((PTRating)this.control).Value;
                        break;
                    case TYPE_TEXTBLOCK:
                        break;
                }

                return value;
            }
            set
            {
                setValueToControl(value, CTRL_STATUS_SAME);
            }
        }

        internal Dictionary<string, string> ItemsList
        {
            get
            {
                return itemsList;
            }
            set
            {
                itemsList = value;
            }
        }

        internal string InvalidDictionaryKey
        {
            get
            {
                return this.invalidValueKey;
            }
            set
            {
                this.invalidValueKey = value;
            }
        }

        internal string NullDictionaryKey
        {
            get
            {
                return this.nullKey;
            }
            set
            {
                this.nullKey = value;
            }
        }

        internal string NonStandardDictionaryInvalidDisplay
        {
            get
            {
                return this.invalidDictionaryItemDisplay;
            }
            set
            {
                this.invalidDictionaryItemDisplay = value;
            }
        }

        internal string NullDictionaryItemDisplay
        {
            get
            {
                return this.nullDictionaryItemDisplay;
            }
            set
            {
                this.nullDictionaryItemDisplay = value;
            }
        }



        /// <summary>
        /// Removes the synthesized marker items: multiple values, invalid display and null display.
        /// If one of them was selected, the first real item is selected instead, so SelectedItem
        /// never refers to a removed item.
        /// </summary>
        private void cleanDictionaryBasedComboBox()
        {
            ComboBox comboBoxControl = this.control as ComboBox;
            bool poppedAndReselected = false;

            if (comboBoxControl.Items.Contains(MetadataAutoUxFixup.multipleValuesText))
            {
                // SelectedItem is dereferenced without a null check. This relies on a selection
                // existing whenever one of the markers is in Items.
                if (comboBoxControl.SelectedItem.Equals(MetadataAutoUxFixup.multipleValuesText))
                {
                    poppedAndReselected = true;
                }
                comboBoxControl.Items.Remove(MetadataAutoUxFixup.multipleValuesText);
            }
            if (comboBoxControl.Items.Contains(invalidDictionaryItemDisplay))
            {
                if (comboBoxControl.SelectedItem.Equals(invalidDictionaryItemDisplay))
                {
                    poppedAndReselected = true;
                }
                comboBoxControl.Items.Remove(invalidDictionaryItemDisplay);
            }
            if (comboBoxControl.Items.Contains(nullDictionaryItemDisplay))
            {
                if (comboBoxControl.SelectedItem.Equals(nullDictionaryItemDisplay))
                {
                    poppedAndReselected = true;
                }
                comboBoxControl.Items.Remove(nullDictionaryItemDisplay);
            }

            if (poppedAndReselected)
            {
                comboBoxControl.SelectedIndex = 0;
            }
        }


        private void dictionaryBasedComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Removes the Multiple Values or InvalidValue markers from having been added an display synthesized
            // for a particular image, and put back into empty states on a per image basis.
            if (!inItemsListInitForImg)
            {
                cleanDictionaryBasedComboBox();
            }
        }


        public static string MultipleValuesText
        {
            get
            {
                return multipleValuesText;
            }
        }

        public static void presentTabData(IDataPane pane, Collection<ToolboxImageFileProxy> images)
        {
            if (pane.FixUps != null)
            {
                foreach (MetadataAutoUxFixup fixup in pane.FixUps)
                {
                    if (fixup.Control != null)
                    {
                        fixup.autoPresentData(images);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes only the fixups bound to metadata index idx; all other controls on the pane
        /// keep what they show. The image parameter is not used.
        /// </summary>
        public static void updateTabData(Collection<ToolboxImageFileProxy> images, IDataPane pane, ToolboxImageFileProxy image, int idx)
        {
            if (pane.FixUps != null)
            {
                foreach (MetadataAutoUxFixup fixup in pane.FixUps)
                {
                    if (fixup.Control != null)
                    {
                        if (fixup.MetadataItemIdx == idx)
                        {
                            fixup.autoPresentData(images);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Empty value per control type: null for dates, 0 for ratings, and "" for everything else.
        /// </summary>
        static private object nullRepresentation(int ctrlTypeIdx)
        {
            switch (ctrlTypeIdx)
            {
                case TYPE_DATEPICKER:
                    return null;
                case TYPE_RATING:
                    return 0;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Compares every image's value with the first image's value. Null compared with null
        /// counts as equal. For example, values [null, null] are not mixed, while [null, "a"] are.
        /// </summary>
        public static bool isMultipleValues(Collection<ToolboxImageFileProxy> images, int metadataIdx)
        {
            bool multipleValues = false;

            if (images.Count < 2)
            {
                return false;
            }

            object previousValue = images[0].Data[metadataIdx];

            for (int i = 1; i < images.Count; i++)
            {
                object v = images[i].Data[metadataIdx];

                if ((previousValue == null && v != null) || (previousValue != null && !previousValue.Equals(v)))
                {
                    multipleValues = true;
                    break;
                }
            }

            return multipleValues;
        }

        static public object oneOfMany(Collection<ToolboxImageFileProxy> images, bool standardMultipleMessage, int ctrlTypeIdx, int metadataIdx)
        {
            // images must not be empty: images[0] is read before any count check. presentData
            // guards against this.
            object value = images[0].Data[metadataIdx];

            if (images.Count != 1)
            {
                if (isMultipleValues(images, metadataIdx))
                {
                    if (standardMultipleMessage)
                    {
                        switch (ctrlTypeIdx)
                        {
                            case TYPE_RATING:
                                // When values are mixed, a rating shows 0 stars and a date shows
                                // DateTime.MinValue, because neither type can hold the marker
                                // string.
                                return 0;  // YUCK!!
                            case TYPE_TEXTBLOCK:
                            case TYPE_COMBOBOX:
                            case TYPE_TEXTBOX:
                                return multipleValuesText;
                            case TYPE_DATEPICKER:
                                return DateTime.MinValue;  // YUCK!!!
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            if (value != null)
            {
                return value;
            }

            return nullRepresentation(ctrlTypeIdx);
        }

        
        /// <summary>
        /// Call this after the policy changes. It re-resolves each fixup's index from its stored
        /// name, so tag indexes stay valid.
        /// </summary>
        public static void policyChanged(Collection<MetadataAutoUxFixup> fixUps)
        {
            if (fixUps != null)
            {
                foreach (MetadataAutoUxFixup fixup in fixUps)
                {
                    fixup.MetadataItemIdx = policy.getTagIndex(fixup.MetadataItemName);
                }
            }
        }

        public static void saveAllDataAndState(Collection<MetadataAutoUxFixup> fixUps, Collection<ToolboxImageFileProxy> images, Dictionary<string, object> values)
        {
            if (fixUps != null)
            {
                foreach (MetadataAutoUxFixup fixup in fixUps)
                {
                    if ((fixup.AutoFill & AUTO_SAVE) != 0)
                    {
                        fixup.saveDataAndState(images, values);
                    }
                }
            }
        }
        public static void setPolicy(MetadataPolicy p)
        {
            policy = p;
        }

        public static MetadataAutoUxFixup findFromControlName(Collection<MetadataAutoUxFixup> fixups, string controlName)
        {
            if (fixups == null)
            {
                return null;
            }

            MetadataAutoUxFixup result = null;
            foreach (MetadataAutoUxFixup fixup in fixups)
            {
                if (fixup.controlName.Equals(controlName))
                {
                    result = fixup;
                    break;
                }
            }
            return result;
        }

        public static MetadataAutoUxFixup findFromMetadataTag(Collection<MetadataAutoUxFixup> fixups, string metadataTagName)
        {
            // Returns the first fixup bound to the tag's index, or null if the tag is unknown or
            // there is no list.
            int idx = policy.getTagIndex(metadataTagName);
            if (idx == -1)
            {
                return null;
            }

            if (fixups == null)
            {
                return null;
            }

            MetadataAutoUxFixup result = null;
            foreach (MetadataAutoUxFixup fixup in fixups)
            {
                if (fixup.MetadataItemIdx == idx)
                {
                    result = fixup;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Builds one fixup from the UxBinding element the iterator is on. It returns null for
        /// Context="DocOnly" and throws on an unknown AutoFill value.
        /// </summary>
        public static MetadataAutoUxFixup load(XPathNodeIterator nodeItor)
        {
            string context = nodeItor.Current.GetAttribute("Context", string.Empty);
            string autoFillThis = nodeItor.Current.GetAttribute("AutoFill", string.Empty);

            if (context.CompareTo("DocOnly") == 0)
            {
                return null;
            }

            MetadataAutoUxFixup fixup = new MetadataAutoUxFixup();
            fixup.ControlName = nodeItor.Current.GetAttribute("UxItem", string.Empty);

            if (autoFillThis.Equals("SaveOnly"))
            {
                fixup.AutoFill = AUTO_SAVE;
            }
            else if (autoFillThis.Equals("FillOnly"))
            {
                fixup.AutoFill = AUTO_FILL;
            }
            else if (autoFillThis.Equals("None"))
            {
                fixup.AutoFill = 0;
            }
            else if (!autoFillThis.Equals(string.Empty))
            {
                throw new Exception("Bad data, bad! bad! bad!");
            }

            string policyItemRef = nodeItor.Current.GetAttribute("PolicyItem", String.Empty);
            string mruParam = nodeItor.Current.GetAttribute("Mru", String.Empty);

            if (!string.IsNullOrEmpty(mruParam))
            {
                fixup.MruDriver = true;
            }

            if (!String.IsNullOrEmpty(policyItemRef))
            {
                fixup.MetadataItemName = policyItemRef;
                // An item name that the policy does not know gives -1, so finalLoad will leave
                // this fixup unbound.
                fixup.MetadataItemIdx = MetadataAutoUxFixup.policy.getTagIndex(policyItemRef);
            }

            if (nodeItor.Current.HasChildren)
            {
                // A clone is used so that moving to the children does not move the caller's
                // iterator, which still has to step to the next UxBinding.
                XPathNodeIterator dictionaryIterator = nodeItor.Clone();

                // normally dictionaries not allowed, but we know we have children, so we check for one
                if (dictionaryIterator.Current.MoveToChild("ItemsList", string.Empty))
                {
                    Dictionary<string, string> dictionary = new Dictionary<string, string>();
                    fixup.ItemsList = dictionary;

                    // We have a source we can navigate to a dictionary
                    bool keepGoing = dictionaryIterator.Current.MoveToChild("Item", string.Empty);

                    while (keepGoing)
                    {
                        string dictDisplay = dictionaryIterator.Current.GetAttribute("Display", string.Empty);

                        // NOTE: we intentionally DO NOT throw an exception here for it.
                        // There are certain circumstances where items in these dictionaries will be corrupt.
                        // they have to do with sequencing errors in bootstrapping, really. But the best thing
                        // we can do is give the rest of the UX and classses a valid value to operate against.
                        string dictValue = dictionaryIterator.Current.GetAttribute("Value", String.Empty);

                        // if the tag in the source where not found, we know that the resulting value will be null,
                        // on the other hand, the tag exists and reading the corresponding metadata from the file
                        // resulted a garbage value. Garbage      can be a wide variety of things: stuff found which does
                        // not conform to schema regexps an file parse errors, unmanagable payloads, etc.
                        string dictIllegal = dictionaryIterator.Current.GetAttribute("Illegal", string.Empty);
                        string dictNull = dictionaryIterator.Current.GetAttribute("Null", string.Empty);

                        // An Item can serve as the illegal or null fallback. With a Value it names
                        // a dictionary key; without one, its Display string becomes a synthesized
                        // item that is never added to the dictionary.
                        if (!String.IsNullOrEmpty(dictIllegal))
                        {
                            if (String.IsNullOrEmpty(dictValue))
                            {
                                // No valid key, OK, we will supply a beautified
                                // invalid metadata value for presentation, - e.g. NonStandard.gif in the metadata
                                fixup.NonStandardDictionaryInvalidDisplay = dictDisplay;
                            }
                            else
                            {
                                // valid key, let this it control presentation of all illegal metadata
                                // key, that has an invalid value.
                                fixup.InvalidDictionaryKey = dictValue;
                            }
                        }

                        // Exactly like illegal - but this is the notion of a null data value
                        // Null might not a a representation, and a dictionary entry exists to 
                        // give null a display value.
                        // As coded, you could have a value for both illegal -AND- null ... and you
                        // therefore do NOT have to set a value for null to validate missing metadata.
                        if (!String.IsNullOrEmpty(dictNull))
                        {
                            if (String.IsNullOrEmpty(dictValue))
                            {
                                // UX Formatted Invalid value (and no good replacement)
                                fixup.NullDictionaryItemDisplay = dictDisplay;

                            }
                            else
                            {
                                // Here we have valid key, that provides explicit semantics for bad data
                                fixup.NullDictionaryKey = dictValue;
                            }
                        }


                        // If the values are both valid, add to the dictionary
                        if (!String.IsNullOrEmpty(dictValue))
                        {
                            // Items without a Value are not added. A repeated Value makes
                            // Dictionary.Add throw.
                            dictionary.Add(dictValue, dictDisplay);
                        }

                        keepGoing = dictionaryIterator.Current.MoveToNext("Item", string.Empty);
                    }
                }
            }

            return fixup;
        }

        /// <summary>
        /// Runs after the pane's controls exist. Fixups with index -1 get no control, so
        /// presentTabData and updateTabData skip them, because Control stays null.
        /// </summary>
        public static void finalLoad(IDataPane pane)
        {
            Collection<MetadataAutoUxFixup> fixUps = pane.FixUps;
            if (fixUps != null)
            {
                foreach (MetadataAutoUxFixup fixup in fixUps)
                {
                    // minus1 signifies a placeholder that does cause anything to happen
                    if (fixup.MetadataItemIdx > -1)
                    {
                        fixup.fixReferences((FrameworkElement)pane);
                    }
                }
            }
        }

        // Static method on the class used ONLY to load the data about speciifc panes, and how it should bind to metadata panes.

        public static void loadPaneControls(Stream stream, IDataPane[] panes)
        {
            string[] name = new string[panes.Length];

            for (int i = 0; i < panes.Length; i++)
            {
                name[i] = panes[i].GetType().Name;
            }

            XmlTextReader textReader = new XmlTextReader(stream);
            // With no resolver, external DTDs and entities in the binding file are not fetched.
            textReader.XmlResolver = null;

            XPathDocument document = new XPathDocument(textReader);
            XPathNavigator navigator = document.CreateNavigator();
            XPathNodeIterator root = navigator.Select("/AutoBindings");
            XPathNodeIterator tabs;

            // The document root must be AutoBindings, or root.Current does not point at the
            // expected element.
            root.MoveNext();
            tabs = root.Current.SelectChildren("DataTabItem", string.Empty);
            bool foundPane = tabs.MoveNext();
            while (foundPane)
            {
                string tabName = tabs.Current.GetAttribute("Name", string.Empty);

                for(int i = 0; i < name.Length; i++){
                    // A pane matches a DataTabItem by its runtime type's simple name. Only the
                    // first matching pane is filled, because of the break below.
                    if (name[i].CompareTo(tabName) == 0){
                        XPathNodeIterator nodes = tabs.Clone();
                        bool foundNode = nodes.Current.MoveToChild("Names", string.Empty);

                        Collection<MetadataAutoUxFixup> fixUps = panes[i].FixUps;

                        if (foundNode){
                            string visual = nodes.Current.GetAttribute("Visual", string.Empty);
                            string hierarchy = nodes.Current.GetAttribute("Hierarchy", string.Empty);
                            string icon = nodes.Current.GetAttribute("Icon", string.Empty);

                            if (!string.IsNullOrEmpty(visual))
                            {
                                panes[i].VisualName = visual;
                            }
                            if (!string.IsNullOrEmpty(hierarchy))
                            {
                                char[] slash = new char[1] { '\\' };
                                // Hierarchy is a backslash-separated path. For example, "A\B"
                                // becomes ["A", "B"].
                                panes[i].VisualNameHierarchy = hierarchy.Split(slash);
                            }
                            
                            if (!string.IsNullOrEmpty(icon))
                            {
                                Assembly a = Assembly.GetAssembly(panes[i].GetType());
                                // The icon is an embedded resource named with the pane type's
                                // namespace plus ".GIF." plus the Icon value.
                                Stream s = a.GetManifestResourceStream(panes[i].GetType().Namespace + ".GIF." + icon);
                                BitmapImage bitmap = new BitmapImage();

                                bitmap.BeginInit();
                                bitmap.StreamSource = s;
                                bitmap.EndInit();
                                panes[i].VisualImage = bitmap;
                            }
                        }

                        // Now that we know the pane name matches, we can bind remaining data
                        // to the plane - in this case what metadata each control on the pane
                        // should bind to.

                        if (fixUps != null)
                        {
                            // Clone of the tabs has selected the "current" pane element context
                            // we now move from the pane element down to the metadata bindings themselves
                            nodes = tabs.Clone();

                            foundNode = nodes.Current.MoveToChild("UxBinding", string.Empty);

                            while (foundNode)
                            {
                                MetadataAutoUxFixup fixup = load(nodes);
                                if (fixup != null)
                                {
                                    fixUps.Add(fixup);
                                }

                                foundNode = nodes.Current.MoveToNext("UxBinding", string.Empty);
                            }
                        }
                        break;
                    }
                }
                
                foundPane = tabs.Current.MoveToNext("DataTabItem", string.Empty);
            }

            textReader.Close();
        }
    }
}
