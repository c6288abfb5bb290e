using System;
using System.Windows.Forms;

namespace HelperLibrary
{
    /// <summary>
    /// Advanced TextBox Control implementation.
    /// </summary>
    public class AdvTextBox : TextBox
    {
        #region Events & Private Variables

        /// <summary>
        /// Event raised when the RememberHistory property value changed.
        /// </summary>
        public event EventHandler RememberHistoryChanged;
        /// <summary>
        /// Event raised when the Numeric property value changed.
        /// </summary>
        public event EventHandler NumericChanged;
        /// <summary>
        /// Event raised when the AutoCorrectNumber property value changed.
        /// </summary>
        public event EventHandler AutoCorrectNumberChanged;
        /// <summary>
        /// Handler the TextBox error and shows it using ErrorProvider class.
        /// </summary>
        public event ErrorProviderHandler ErrorProviderMessage;

        /// <summary>
        /// True if TextBox control will restore the lastValidNum value and put it in the Text property.
        /// </summary>
        private bool autoCorrectNumber = false;
        /// <summary>
        /// True if TextBox control is a numeric textbox.
        /// </summary>
        private bool numeric = false;
        /// <summary>
        /// True if TextBox control will save the TextBox inputs strings in a using it in AutoCompleteCustomSource property.
        /// </summary>
        private bool rememberHistory = false;
        /// <summary>
        /// Stores the last valid number if there are one.
        /// </summary>
        private object lastValidNum = 0;
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets a value indicating whether TextBox control will restore the lastValidNum value 
        /// and put it in the Text property. *TextBox must be Numeric = True.
        /// </summary>
        public bool AutoCorrectNumber
        {
            get
            {
                return autoCorrectNumber;
            }
            set
            {
                // Records whether the value really changed, so the changed event fires only on a
                // real change while the recheck below still runs on every true assignment.
                bool occurChange = autoCorrectNumber != value;
                autoCorrectNumber = value;
                // Turning the option on re-validates the current text right away, which may
                // replace it with the last valid number.
                if (autoCorrectNumber) OnTextChanged(EventArgs.Empty);
                if (occurChange && AutoCorrectNumberChanged != null) AutoCorrectNumberChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether TextBox control is a numeric textbox (contains number only).
        /// </summary>
        public bool Numeric
        {
            get
            {
                return numeric;
            }
            set
            {
                bool occurChange = numeric != value;
                numeric = value;
                // Turning Numeric on re-runs validation at once, so ErrorProviderMessage may fire
                // and the text may be corrected before NumericChanged is raised.
                if (numeric) OnTextChanged(EventArgs.Empty);
                if (occurChange && NumericChanged != null) NumericChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether TextBox control will save the TextBox inputs 
        /// strings in a using it in AutoCompleteCustomSource property.
        /// </summary>
        public bool RememberHistory
        {
            get
            {
                return rememberHistory;
            }
            set
            {
                bool occurChange = rememberHistory != value;
                rememberHistory = value;
                if (rememberHistory)
                {
                    // History is offered through the custom autocomplete list, so the source and a
                    // suggesting mode are forced; turning the option off leaves them as they are.
                    if (AutoCompleteSource != AutoCompleteSource.CustomSource) AutoCompleteSource = AutoCompleteSource.CustomSource;
                    if (AutoCompleteMode == AutoCompleteMode.None) AutoCompleteMode = AutoCompleteMode.SuggestAppend;
                }

                if (occurChange && RememberHistoryChanged != null) RememberHistoryChanged(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the AdvTextBox class.
        /// </summary>
        public AdvTextBox()
            : base()
        {
        }

        #endregion

        #region Events Overrides
        /// <summary>
        /// Implements the KeyUp event to control the textbox history.
        /// </summary>
        /// <param name="e">A KeyEventArgs that contains the event data.</param>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (RememberHistory)
            {
                int index = -1;

                // Only a non-blank entry confirmed with Enter is stored, and an entry already in
                // the list is not added again, so the list holds no duplicates.
                if (e.KeyCode == Keys.Enter && this.Text.Trim().Length > 0)
                {
                    if (AutoCompleteCustomSource != null) index = AutoCompleteCustomSource.IndexOf(this.Text);
                    if (index < 0) AutoCompleteCustomSource.Add(this.Text);
                    // Selecting all lets the next typing replace the confirmed entry.
                    this.SelectAll();
                }
            }

            base.OnKeyUp(e);
        }

        /// <summary>
        /// Handles the TextChanged event, in this event TextBox value is verified if it's a 
        /// numeric value (zero to * and saves the value string in the LastValidNum variable.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            // IsNumber has side effects: it updates lastValidNum and raises ErrorProviderMessage,
            // so it runs whenever Numeric is on, even with AutoCorrectNumber off.
            if (Numeric && !IsNumber && AutoCorrectNumber)
            {
                // Setting Text raises TextChanged again; the restored number parses, so the second
                // pass does not correct it again.
                this.Text = this.lastValidNum.ToString();
            }

            base.OnTextChanged(e);
        }
        #endregion

        #region Checks & Validations

        /// <summary>
        /// Gets a bool value indicating if Text property is a Double value.
        /// </summary>
        private bool IsNumber
        {
            get
            {
                try
                {
                    // Parsing uses the current culture, so the decimal separator depends on the
                    // user's settings; a valid parse becomes the value restored on later bad
                    // input.
                    this.lastValidNum = Convert.ToDouble(this.Text);

                    if (ErrorProviderMessage != null) ErrorProviderMessage(this, new ErrorProviderEventArgs(null));

                    return true;
                }
                catch (Exception)
                {
                    // Every failed conversion, including an empty text, is reported the same way
                    // and returns false.
                    if (ErrorProviderMessage != null) ErrorProviderMessage(this, new ErrorProviderEventArgs("Not a valid Number."));
                    return false;
                }
            }
        }
        #endregion
    }
}
