using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace SyleLix
{
    /// <summary>
    /// A labelled slider built inside a grid and bound by reflection to a named property (or
    /// field) of a target object: moving it writes the value, SetTarget points it at another object.
    /// </summary>
    public class SliderSetting
    {
        internal delegate void SliderChangedD(double Value);

        internal Slider SliderValue;
        /// <summary>
        /// Called after every value the slider writes.
        /// </summary>
        internal SliderChangedD SliderChanged = null;

        private const BindingFlags _Flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        private readonly MainWindow MyWindow;
        private readonly Label _LblValue;
        /// <summary>
        /// 0 double, 1 int, 2 byte: integer types move in whole steps.
        /// </summary>
        private readonly int _Type;
        private readonly int _Decimals;
        private readonly string _MinText;
        private readonly string[] _Values;
        private object _Target;
        private string _Property;
        private bool _NoWrite = false;

        /// <summary>
        /// MinText is shown at the minimum position; Values, when given, names each integer
        /// position from 0 (positions outside it show the number).
        /// </summary>
        public SliderSetting(MainWindow _MyWindow, object Target, Grid MyGrid, string Property, string Label,
            double Min, double Max, int Type = 0, int Decimals = 0, string MinText = null, string[] Values = null)
        {
            MyWindow = _MyWindow;
            _Type = Type;
            _Decimals = Decimals;
            _MinText = MinText;
            _Values = Values;
            _Target = Target;
            _Property = Property;

            MyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(110) });
            MyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            MyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });
            Label _Lbl = new Label { Content = Label, VerticalAlignment = VerticalAlignment.Center };
            SliderValue = new Slider { Minimum = Min, Maximum = Max, VerticalAlignment = VerticalAlignment.Center };
            if (_Type != 0)
            {
                SliderValue.IsSnapToTickEnabled = true;
                SliderValue.TickFrequency = 1;
                SliderValue.SmallChange = 1;
                SliderValue.LargeChange = 1;
            }
            else
            {
                SliderValue.SmallChange = Math.Pow(10, -_Decimals);
                SliderValue.LargeChange = SliderValue.SmallChange;
            }
            _LblValue = new Label { VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(_Lbl, 0);
            Grid.SetColumn(SliderValue, 1);
            Grid.SetColumn(_LblValue, 2);
            MyGrid.Children.Add(_Lbl);
            MyGrid.Children.Add(SliderValue);
            MyGrid.Children.Add(_LblValue);

            _NoWrite = true;
            SliderValue.Value = _Read(Target, Property, Min);
            _NoWrite = false;
            _ShowValue();
            SliderValue.ValueChanged += SliderValue_ValueChanged;
        }

        /// <summary>
        /// Camera slider: starts from the camera's value and writes through the CameraSettings
        /// property, which MainWindow.WriteCameraPar passes to the camera before each frame.
        /// </summary>
        public SliderSetting(MainWindow _MyWindow, object Camera, CameraSettings Settings, Grid MyGrid, string CameraProperty,
            string SettingsProperty, string Label, double Min, double Max, int Type, int Decimals)
            : this(_MyWindow, null, MyGrid, null, Label, Min, Max, Type, Decimals)
        {
            _Target = Settings;
            _Property = SettingsProperty;
            double _Val = _Read(Camera, CameraProperty, Min);
            _NoWrite = true;
            SliderValue.Value = _Val;
            _NoWrite = false;
            _SetMember(_Val);
            _ShowValue();
        }

        internal double MaxValue
        {
            get => SliderValue.Maximum;
            set => SliderValue.Maximum = value;
        }

        internal double MinValue
        {
            get => SliderValue.Minimum;
            set => SliderValue.Minimum = value;
        }

        /// <summary>
        /// Moves the slider and writes the value to the target even when it is unchanged.
        /// </summary>
        internal void SetSliderValue(double Value)
        {
            if (SliderValue.Value == Value) _Write(Value);
            else SliderValue.Value = Value;
        }

        /// <summary>
        /// Binds the slider to another object's property and shows its value without writing it.
        /// </summary>
        internal void SetTarget(object Target, string Property, double Value)
        {
            _Target = Target;
            _Property = Property;
            _NoWrite = true;
            SliderValue.Value = Value;
            _NoWrite = false;
            _ShowValue();
        }

        private void SliderValue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_NoWrite) return;
            _Write(e.NewValue);
        }

        private void _Write(double Value)
        {
            Value = Math.Round(Value, _Type == 0 ? _Decimals : 0);
            _SetMember(Value);
            _ShowValue();
            SliderChanged?.Invoke(Value);
        }

        private void _SetMember(double Value)
        {
            if (_Target == null || _Property == null) return;
            PropertyInfo _P = _Target.GetType().GetProperty(_Property, _Flags);
            if (_P != null)
            {
                _P.SetValue(_Target, Convert.ChangeType(Value, _P.PropertyType));
                return;
            }
            FieldInfo _F = _Target.GetType().GetField(_Property, _Flags);
            _F?.SetValue(_Target, Convert.ChangeType(Value, _F.FieldType));
        }

        private static double _Read(object Target, string Property, double Default)
        {
            if (Target == null || Property == null) return Default;
            PropertyInfo _P = Target.GetType().GetProperty(Property, _Flags);
            if (_P != null) return Convert.ToDouble(_P.GetValue(Target));
            FieldInfo _F = Target.GetType().GetField(Property, _Flags);
            return _F != null ? Convert.ToDouble(_F.GetValue(Target)) : Default;
        }

        private void _ShowValue()
        {
            double _V = SliderValue.Value;
            int _I = (int)Math.Round(_V);
            if (_Values != null && _I >= 0 && _I < _Values.Length) _LblValue.Content = _Values[_I];
            else if (_MinText != null && _V <= SliderValue.Minimum) _LblValue.Content = _MinText;
            else _LblValue.Content = _V.ToString("F" + (_Type == 0 ? _Decimals : 0), MyWindow.NewProvider);
        }
    }
}
