/*
 * Numeric spinner control: a text box with up and down buttons and arrow keys that step a decimal
 * value between MinValue and MaxValue by Increment. Every step first reparses the text box into
 * Value, so typed text is the base of the step, and each key release also reparses it. Each change
 * to Value raises the bubbling SpinnerValueChanged routed event and then PropertyChanged.
 * BindSpinner ties the text box to a property of a QTPControl through a converter, and
 * ClearBinding removes that tie.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.IO;
using System.Windows.Input;
using System.ComponentModel;
using RalteVia;

namespace VelviTecPro
{
    /// <summary>
    /// Interaction logic for QTPSpinner.xaml
    /// </summary>
    public partial class QTPSpinner : UserControl, INotifyPropertyChanged
    {
        public static readonly RoutedEvent
            SpinnerValueChangedEvent =
                EventManager.RegisterRoutedEvent("SpinnerValueChanged", RoutingStrategy.Bubble,
                                                 typeof(RoutedEventHandler), typeof(Button));

        public event RoutedEventHandler SpinnerValueChanged
        {
            add { AddHandler(SpinnerValueChangedEvent, value); }
            remove { RemoveHandler(SpinnerValueChangedEvent, value); }
        }

        /// <summary>
        /// Backing store; it starts at 1, while MinValue, MaxValue and Increment start at 0 until
        /// they are set.
        /// </summary>
        private decimal _value = 1;

        public decimal MinValue { get; set; }

        public decimal MaxValue { get; set; }

        public decimal Increment { get; set; }

        /// <summary>
        /// The Value getter passes this to Math.Round as the digit count, so it must stay within 0
        /// to 28.
        /// </summary>
        public int DecimalPlaces { get; set; }

        public string LabelText
        {
            get { return TextLabel.Text.ToString(); }
            set { TextLabel.Text = value.ToString(); }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        public double ValueWidth
        {
            get { return tValue.Width; }
            set { tValue.Width = value; }
        }

        public double LabelWidth
        {
            get { return TextLabel.Width; }
            set { TextLabel.Width = value; }
        }

        public decimal Value
        {
            // Rounds on read only, so _value keeps full precision. Math.Round on a decimal rounds
            // halves to even, so 2.5 with DecimalPlaces 0 reads as 2.
            get { return Math.Round(_value, DecimalPlaces); }
            set
            {
             
                // Compares against the unrounded _value, so assigning an equal value raises no
                // events.
                if (value != _value)
                {
                    _value = value;
                    RaiseEvent(new RoutedEventArgs(SpinnerValueChangedEvent));
                    OnPropertyChanged("Value");
                }
            }
        }

        //Constructor
        public QTPSpinner()
        {
            InitializeComponent();
        }



        private void bValueUp_Click(object sender, RoutedEventArgs e)
        {
            ValueUp();
        }

        private void bValueDown_Click(object sender, RoutedEventArgs e)
        {
            ValueDown();
        }

        /// <summary>
        /// A null Source returns early and leaves any existing binding in place.
        /// UpdateSourceTrigger.PropertyChanged sends each text edit back to the source through the
        /// converter.
        /// </summary>
        public void BindSpinner(QTPControl Source, string Property)
        {
            if (Source == null)
                return;

            Binding myBinding = new Binding();
            myBinding.Source = Source;
            myBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            // Depth and blur both read the single DropShadow property, and only the converter
            // decides which part of it the text shows.
            if (Property == "DropShadowDepth")
            {
                myBinding.Path = new PropertyPath("DropShadow");
                myBinding.Converter = new DropShadowDepthConverter();
                tValue.SetBinding(TextBox.TextProperty, myBinding);
            }
            else if (Property == "DropShadowBlur")
            {
                myBinding.Path = new PropertyPath("DropShadow");
                myBinding.Converter = new DropShadowRadiusConverter();
                tValue.SetBinding(TextBox.TextProperty, myBinding);
            }
            else
            {
                // Any other name is used directly as the property path, with the thickness
                // converter.
                myBinding.Path = new PropertyPath(Property);
                myBinding.Converter = new QTPThicknessConverter();
                tValue.SetBinding(TextBox.TextProperty, myBinding);
            }
        }

        public void ClearBinding()
        {
            BindingOperations.ClearBinding(tValue, TextBox.TextProperty);
        }

        private void ValueUp()
        {
            try
            {
                if (tValue.Text != "" && tValue.Text != null)
                {
                    // The text is reparsed first, so a typed value is the base of the step. A
                    // parse failure jumps to the message box and nothing is stepped.
                    Value = Convert.ToDecimal(tValue.Text);
                    // Steps only when a whole Increment still fits below MaxValue. With MaxValue
                    // 10 and Increment 1, 9 becomes 10 but 9.5 stays 9.5.
                    if (Value <= MaxValue - Increment)
                    {
                        Value += Increment;
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show("It Failed");
            }
        }

        private void ValueDown()
        {
            try
            {
                // Empty text counts as 0. Unparsable text is ignored and the earlier Value is
                // kept.
                if (tValue.Text == "" || tValue.Text == null)
                {
                    Value = 0;
                }
                else
                {

                    Value = Convert.ToDecimal(tValue.Text);
                }
            }
            catch (Exception)
            {
            }

            // This check runs even after a failed parse. With MinValue 0 and Increment 1, 1
            // becomes 0 but 0.5 is left unchanged.
            if (Value >= MinValue + Increment)
            {
                Value -= Increment;
            }
        }

        private void tValue_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Up)
            {
                ValueUp();
            }
            else if (e.Key == System.Windows.Input.Key.Down)
            {
                ValueDown();
            }
        }

        /// <summary>
        /// Reparses after every key release so typed text reaches Value. Invalid text leaves Value
        /// as it was.
        /// </summary>
        private void tValue_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (tValue.Text == "" || tValue.Text == null)
                {
                    Value = 0;
                }
                else
                {
                    Value = Convert.ToDecimal(tValue.Text);
                }
            }
            catch (Exception)
            {

            }
        }
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion
    }
}
