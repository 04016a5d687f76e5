/*
 * Drives an LED controller over a serial link at 115200 baud, using one-line text commands: "c 0x"
 * plus hex colour, "b" for brightness, "s" for speed, "m" for effect and "f " to save. An HSB
 * colour picker and the controls read and write user settings. start_button_Click opens the port
 * and then signals runThread. Only then does ReceiveThread read reply lines and pass them through
 * the dispatcher to AddToList. AddToList turns each reply back into a command and writes sendLine
 * again whenever the two differ. Upload_Click closes the port and flashes a hex file to the board.
 */
using LED.Control;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Text.RegularExpressions;
using System.IO.Ports;
using System.Threading;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.IO;
using Properties = LED.Control.Properties;


namespace Sysaza.Demo
{
    /// <summary>
    /// Signature used by the Apply event, which ApplyEvent raises.
    /// </summary>
    public delegate void ApplyEventHandler(object sender, EventArgs e);

    public partial class Window : System.Windows.Window
    {
        #region Eventhandler members
        /// <summary>
        /// Raised by ApplyEvent with this window as sender.
        /// </summary>
        public event ApplyEventHandler Apply;
        #endregion

        #region Classwide private members

        /// <summary>
        /// sendLine holds the last command written and receiveLine the command rebuilt from the
        /// latest reply; AddToList compares the two. color_hex is the hex text that UpdateInfo last
        /// copied and that set_color_Click sends.
        /// </summary>
        private string color_hex, sendLine, receiveLine;
        /// <summary>
        /// One port object serves scanning, connecting and closing; Upload_Click closes it so the
        /// uploader can open the same port name.
        /// </summary>
        private SerialPort currentSerial;
        private const string TERM_CHAR = "\n";
        /// <summary>
        /// Current hue in degrees (0–360) plus saturation and brightness (0–1). LoadColor replaces
        /// it, UpdateColorPicker and UpdateGradientPicker change parts of it, and UpdateColor turns
        /// it into selectedColor.
        /// </summary>
        private ColorHSB colorHSB;
        private Color selectedColor;
        /// <summary>
        /// Drag flags are set on mouse down and cleared on mouse up; the matching MouseMove handler
        /// does nothing unless its flag is set.
        /// </summary>
        private bool isMovingColorPick;
        private bool isMovingGradient;
        /// <summary>
        /// True only while UpdateInfo writes ColorHex, so that the write does not re-enter
        /// ColorHex_TextChanged and reload the colour.
        /// </summary>
        private bool ignoreTextChangeEvent;
        private string[] ledEffects;
        private Thread t;
        /// <summary>
        /// Starts unsignalled, so ReceiveThread blocks until start_button_Click calls Set. The stop
        /// and closing handlers, Upload_Click and the thread itself after a failed read all reset
        /// it.
        /// </summary>
        private ManualResetEvent runThread = new ManualResetEvent(false);
        /// <summary>
        /// Kept as fields so the receive thread can marshal its work onto the UI thread through
        /// Dispatcher.Invoke.
        /// </summary>
        private DelegateAddToList m_DelegateAddToList;
        private DelegateStopPerformClick m_DelegateStopPerformClick;
        private Window _window;
        #endregion

        /// <summary>
        /// Signatures for the marshalled calls: one passes a reply line, one stops the connection.
        /// </summary>
        private delegate void DelegateAddToList(string msg);
        private delegate void DelegateStopPerformClick();
        private delegate void UpdateUiTextDelegate(string text);

        public Window()
        {
            InitializeComponent();

            // ScanSerialPort leaves PortName on the last name it tried; start_button_Click sets it
            // again from the combo box before opening.
            currentSerial = new SerialPort();
            ScanSerialPort(currentSerial, port_combobox);
            port_combobox.SelectedIndex = Properties.Settings.Default.COM_port;

            // The index of each name is the number set_effect_SelectionChanged sends as "m n".
            ledEffects = new string[] { "Static", "Rainbow", "Breathing", "Color wipe", "Theater chase", "Strobe", "Fire" };
            foreach (string effect in ledEffects)
            {
                set_effect.Items.Add(effect);
            }

            m_DelegateAddToList = new DelegateAddToList(AddToList);
            // Calls the stop handler as if the button had been clicked, with null event args.
            m_DelegateStopPerformClick = new DelegateStopPerformClick(() => stop_button_Click(stop_button, null));

            // The thread starts at once but waits on runThread until a connection is made. The
            // thread is not marked as background, and MainWindow_Closing aborts it.
            t = new Thread(ReceiveThread);
            t.Start();

            // ColorHex_TextChanged loads the saved colour into the picker, as it does on Connect.
            ColorHex.Text = "#" + Properties.Settings.Default.SetColor;
        }

        private void LanguageChanged(Object sender, EventArgs e)
        {
            CultureInfo currLang = App.Language;

        }



        /// <summary>
        /// The outer loop waits for runThread to be signalled. The inner loop reads lines until a
        /// read throws. ReadLine blocks until a full line arrives. Dispatcher.Invoke is
        /// synchronous, so each reply is handled on the UI thread before the next read starts.
        /// </summary>
        private void ReceiveThread() {
           

            while (true)
            {
                runThread.WaitOne(Timeout.Infinite);

                while (true)
                {
                    try
                    {
                        //Receive new Data and send it to UI-Thread
                        string temp = currentSerial.ReadLine();
                        this.Dispatcher.Invoke(m_DelegateAddToList, temp);
                        
                    }
                    catch
                    {
                        //We will get here when the serial port is closed either due to user action or invalid data received
                        try
                        {
                            // Any exception from the marshalled stop call is swallowed, so the
                            // gate is still reset below.
                            this.Dispatcher.Invoke(m_DelegateStopPerformClick);
                        }
                        catch
                        {

                        }
                        // Resetting before the break makes the outer WaitOne block until the next
                        // connect. Without it the loop would retry ReadLine at once on the closed
                        // port.
                        runThread.Reset();
                        break;
                    }
                }
            }
            

        }

        /// <summary>
        /// Runs on the UI thread for each reply. The first space-separated token picks the case.
        /// Each case sets the status text and rebuilds receiveLine as the command the reply
        /// confirms. A mismatch with sendLine makes the last command go out again.
        /// </summary>
        void AddToList(string msg)
        {
            // The status keeps this single space if no branch sets it.
            string temp = " ";
            int speed = 0;
            int step = 0;

            receiveLine = " ";

            // ReadLine splits on "\n" only, so a trailing "\r" from the board must be removed
            // before the reply is tested below.
            msg = Regex.Replace(msg, @"\r", "");

            if (msg.Split(' ')[0] == "c")
            {
                // Example: reply "c 0xFF8800" becomes "Color set #FF8800", because Remove(0, 2)
                // drops the "0x"; receiveLine becomes "c 0xFF8800".
                temp = "Color set #" + msg.Split(' ')[1].Remove(0, 2);
                receiveLine = "c 0x" + msg.Split(' ')[1].Remove(0, 2);
            }
            if (msg.Split(' ')[0] == "b")
            {
                temp = "Brightness set to " + msg.Split(' ')[1];
                receiveLine = msg;
            }
            if (msg.Split(' ')[0] == "fc")
            {
                temp = "Default values saved";
                receiveLine = msg;
            }
            // The board echoes speed as the raw delay value, so subtracting it from the same base
            // and dividing by the same step used in set_speed_ValueChanged turns it back into the
            // slider value. This only holds if these bases and steps stay identical to the ones in
            // set_speed_ValueChanged.
            if (msg.Split(' ')[0] == "s")
            {
                if (Properties.Settings.Default.MaxSpeed == 10)
                {
                    speed = 16500;
                    step = 1500;
                }
                else if (Properties.Settings.Default.MaxSpeed == 25)
                {
                    speed = 15600;
                    step = 600;
                }
                else
                {
                    speed = 15300;
                    step = 300;
                }

                // Integer division. Example with MaxSpeed 25 and reply "s 12600": (15600 - 12600)
                // / 600 = 5, shown as "Speed set to 5".
                speed = (speed - Convert.ToInt32(msg.Split(' ')[1])) / step;
                temp = "Speed set to " + speed.ToString();
                receiveLine = msg;
            }
            
            // Any other prefix counts as a mode reply, and its second token is the effect index.
            // Example: reply "m 3" gives "Mode set: m 3" and receiveLine "m 3".
            if ((msg.Split(' ')[0] != "c") && 
                (msg.Split(' ')[0] != "b") &&
                (msg.Split(' ')[0] != "s") &&
                (msg.Split(' ')[0] != "fc")
                )
            {
                temp = "Mode set: " + msg;
                receiveLine = "m " + msg.Split(' ')[1];
            }

            // When the board echoes each command, a mismatched reply writes the last command
            // again. The writes repeat until an echo matches sendLine.
            if (receiveLine != sendLine)
            {
                currentSerial.WriteLine(sendLine);
            }
            status_msg.Text = temp;
        }

        
        /// <summary>
        /// Tries COM1 through COM19 and lists only the names that open. A name that is missing or
        /// busy throws and is skipped without notice, and the port is left closed.
        /// </summary>
        private void ScanSerialPort(SerialPort MyPort, ComboBox MyBox)
        {
            MyBox.Items.Clear();
            for (int i = 1; i < 20; i++)
            {
                try
                {
                    string PortName = "COM" + i.ToString();
                    MyPort.PortName = PortName;
                    MyPort.Open();
                    MyBox.Items.Add(PortName);
                    MyPort.Close();

                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Opens the chosen port, restores effect, sliders, colour and power state from settings,
        /// and sends colour and brightness. Setting the effect index or slider values while the
        /// port is open can raise their handlers, which send their own commands and overwrite
        /// sendLine.
        /// </summary>
        private void start_button_Click(object sender, RoutedEventArgs e)
        {

            try
            {

                currentSerial.PortName = port_combobox.Text;
                currentSerial.BaudRate = 115200;


                // Open throws when it fails, so control reaches runThread.Set only after the port
                // has opened.
                currentSerial.Open();

                if(currentSerial.IsOpen)
                {
                    start_button.IsEnabled = false;
                    Upload.IsEnabled = false;
                    stop_button.IsEnabled = true;
                    Save_button.IsEnabled = true;

                    status_msg.Foreground = Brushes.Black;
                    status_msg.Text = "Connected";
                    Properties.Settings.Default.COM_port = port_combobox.SelectedIndex;

                    set_effect.SelectedIndex = Properties.Settings.Default.SelectEffect;
                    set_brightness.Value = Properties.Settings.Default.Brightness;
                    set_speed.Value = Properties.Settings.Default.Speed;

                    // Assigning the text raises ColorHex_TextChanged, which loads the colour into
                    // the picker; through UpdateInfo it also refreshes color_hex.
                    ColorHex.Text = "#" + Properties.Settings.Default.SetColor;

                    currentSerial.WriteLine("c 0x" + Properties.Settings.Default.SetColor);


                    on_off.IsChecked = Properties.Settings.Default.PowerSet;

                    // On sends the stored brightness and off sends "b 0". In both cases sendLine
                    // is set to match the echo the board should return.
                    if (on_off.IsChecked == true)
                    {
                        Properties.Settings.Default.PowerForeground = "#58db00";
                        currentSerial.WriteLine("b " + Properties.Settings.Default.LastSettingBrightness);
                        sendLine = "b " + Properties.Settings.Default.LastSettingBrightness;
                    }
                    if (on_off.IsChecked == false)
                    {
                        Properties.Settings.Default.PowerForeground = "#FF5555";
                        currentSerial.WriteLine("b " + 0);
                        sendLine = "b " + 0;
                    }
                }

                runThread.Set();
                
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            
        }

        /// <summary>
        /// Closing the port can make the receive thread's pending ReadLine fail. That thread then
        /// calls this method again through m_DelegateStopPerformClick with null args.
        /// </summary>
        private void stop_button_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                currentSerial.Close();
                status_msg.Text = "Disconnected";
                start_button.IsEnabled = true;
                stop_button.IsEnabled = false;
                Save_button.IsEnabled = false;

                // Setting IsChecked in code does not raise on_off's Click, so no brightness
                // command is sent here.
                on_off.IsChecked = false;
                Upload.IsEnabled = true;
                Properties.Settings.Default.PowerForeground = "#FF5555";

                runThread.Reset();

            }
            catch (Exception)
            {
                MessageBox.Show("First Connect and then disconnect");
            }
            

        }

        /// <summary>
        /// Settings are saved first so that changes made this session persist. Then the port is
        /// closed, the gate reset, the reader thread aborted and the application shut down.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {

            Properties.Settings.Default.Save();

            if (currentSerial.IsOpen) currentSerial.Close();
            
            runThread.Reset();
            t.Abort();
            Application.Current.Shutdown();

        }

        /// <summary>
        /// While connected, sends "m " plus the list index and stores that index as SelectEffect.
        /// When disconnected, the selection changes only in the UI.
        /// </summary>
        private void set_effect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (currentSerial.IsOpen)
                {
                    var index = set_effect.SelectedIndex;
                    currentSerial.WriteLine("m " + index.ToString());
                    Properties.Settings.Default.SelectEffect = set_effect.SelectedIndex;
                    sendLine = "m " + index.ToString();
                }
            }
            catch
            {

            }
            
        }

        /// <summary>
        /// Scales the slider value by the MaxBrightness setting: ×25 for 10, ×10 for 25, ×5
        /// otherwise. Example: slider 4 with MaxBrightness 10 sends "b 100". The scaled value is
        /// kept for reconnects and for the on/off toggle.
        /// </summary>
        private void set_brightness_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                if (currentSerial.IsOpen)
                {
                    var index = set_brightness.Value;

                    if (Properties.Settings.Default.MaxBrightness == 10)
                    {
                        index *= 25;
                    }
                    else if (Properties.Settings.Default.MaxBrightness == 25)
                    {
                        index *= 10;
                    }
                    else
                    {
                        index *= 5;
                    }

                    currentSerial.WriteLine("b " + index.ToString());
                    Properties.Settings.Default.Brightness = set_brightness.Value;
                    Properties.Settings.Default.LastSettingBrightness = Convert.ToInt32(index);
                    sendLine = "b " + index.ToString();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// A larger slider value sends a smaller number. Example: MaxSpeed 10 and slider 3 gives
        /// 16500 - 4500 = 12000, sent as "s 12000". AddToList reverses the same formula.
        /// </summary>
        private void set_speed_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                if (currentSerial.IsOpen)
                {
                    var index = set_speed.Value;

                    if (Properties.Settings.Default.MaxSpeed == 10)
                    {
                        index = 16500 - index * 1500;
                    }
                    else if (Properties.Settings.Default.MaxSpeed == 25)
                    {
                        index = 15600 - index * 600;
                    }
                    else
                    {
                        index = 15300 - index * 300;
                    }

                    currentSerial.WriteLine("s " + index.ToString());
                    Properties.Settings.Default.Speed = set_speed.Value;
                    sendLine = "s " + index.ToString();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Converts the colour to HSB and places both pointers. Hue maps to x across 256 pixels,
        /// and saturation and brightness map inversely to y; for example, hue 180 gives an x offset
        /// of 128. It then clamps, redraws the gradient and recomputes selectedColor and the hex
        /// text.
        /// </summary>
        public void LoadColor(Color color)
        {
            colorHSB = ColorHSB.RGBtoHSB(color);
            Canvas.SetLeft(ColorPickPointer, Canvas.GetLeft(ColorMapImage) + colorHSB.Hue / 360 * 256);
            Canvas.SetTop(ColorPickPointer, Canvas.GetTop(ColorMapImage) + (256 - colorHSB.Saturation * 256));
            Canvas.SetTop(GradientPointer, Canvas.GetTop(GradientRectangle) + (256 - colorHSB.Brightness * 256));
            ConstraintColorPickPointer();
            ConstraintGradientPointer();
            UpdateGradient(color);
            UpdateColor();
            UpdateInfo();
        }

        public Brush GetBrush()
        {
            return new SolidColorBrush(selectedColor);
        }

        public Color GetColor()
        {
            return selectedColor;
        }

        /// <summary>
        /// The converter's string for a Color has an alpha pair after "#"; Remove(1, 2) drops it.
        /// Example: "#FF336699" becomes "#336699".
        /// </summary>
        public override string ToString()
        {
            BrushConverter brushConverter = new BrushConverter();
            var strfirst = brushConverter.ConvertToString(selectedColor);
            return strfirst.Remove(1, 2);
        }

        /// <summary>
        /// Raises Apply only when there are subscribers.
        /// </summary>
        protected virtual void ApplyEvent(EventArgs e)
        {
            if (Apply != null) Apply(this, e);
        }

        /// <summary>
        /// Moves the pointer to the cursor, clamps it, updates hue and saturation, and captures the
        /// mouse. With capture, MouseMove keeps arriving while the cursor is outside the image.
        /// </summary>
        private void ColorMapImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Canvas.SetLeft(ColorPickPointer, Mouse.GetPosition(ColorPickerCanvas).X);
                Canvas.SetTop(ColorPickPointer, Mouse.GetPosition(ColorPickerCanvas).Y);
                ConstraintColorPickPointer();
                UpdateColorPicker();
                UpdateColor();
                UpdateInfo();
                isMovingColorPick = true;
                Mouse.Capture(ColorMapImage);
            }
        }

        /// <summary>
        /// Ends the drag and releases capture, so later moves over the image no longer change the
        /// colour.
        /// </summary>
        private void ColorMapImage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            isMovingColorPick = false;
            Mouse.Capture(null);
        }

        private void ColorMapImage_MouseMove(object sender, MouseEventArgs e)
        {
            if (isMovingColorPick && e.LeftButton == MouseButtonState.Pressed)
            {
                Canvas.SetLeft(ColorPickPointer, Mouse.GetPosition(ColorPickerCanvas).X);
                Canvas.SetTop(ColorPickPointer, Mouse.GetPosition(ColorPickerCanvas).Y);
                ConstraintColorPickPointer();
                UpdateColorPicker();
                UpdateColor();
                UpdateInfo();
            }
        }

        /// <summary>
        /// Same flow as the colour map, but only vertical position matters, and it sets brightness.
        /// </summary>
        private void GradientRectangle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Canvas.SetTop(GradientPointer, Mouse.GetPosition(ColorPickerCanvas).Y);
                ConstraintGradientPointer();
                UpdateGradientPicker();
                UpdateColor();
                UpdateInfo();
                isMovingGradient = true;
                Mouse.Capture(GradientRectangle);
            }
        }

        private void GradientRectangle_MouseUp(object sender, MouseButtonEventArgs e)
        {
            isMovingGradient = false;
            Mouse.Capture(null);
        }

        private void GradientRectangle_MouseMove(object sender, MouseEventArgs e)
        {
            if (isMovingGradient && e.LeftButton == MouseButtonState.Pressed)
            {
                Canvas.SetTop(GradientPointer, Mouse.GetPosition(ColorPickerCanvas).Y);
                ConstraintGradientPointer();
                UpdateGradientPicker();
                UpdateColor();
                UpdateInfo();
            }
        }

        /// <summary>
        /// Keeps the whole pointer box inside the image; the right and bottom limits subtract its
        /// size. The graphic is then centred on the pointer's top-left corner.
        /// </summary>
        private void ConstraintColorPickPointer()
        {
            double colorMapX = Canvas.GetLeft(ColorMapImage);
            double colorMapY = Canvas.GetTop(ColorMapImage);
            double colorMapWidth = ColorMapImage.Width;
            double colorMapHeight = ColorMapImage.Height;
            if (Canvas.GetLeft(ColorPickPointer) < colorMapX) Canvas.SetLeft(ColorPickPointer, colorMapX);
            if (Canvas.GetLeft(ColorPickPointer) + ColorPickPointer.Width > colorMapX + colorMapWidth)
                Canvas.SetLeft(ColorPickPointer, colorMapX + colorMapWidth - ColorPickPointer.Width);
            if (Canvas.GetTop(ColorPickPointer) < colorMapY) Canvas.SetTop(ColorPickPointer, colorMapY);
            if (Canvas.GetTop(ColorPickPointer) + ColorPickPointer.Height > colorMapY + colorMapHeight)
                Canvas.SetTop(ColorPickPointer, colorMapY + colorMapHeight - ColorPickPointer.Height);
            Canvas.SetLeft(ColorPickPointerGFX, Canvas.GetLeft(ColorPickPointer) - ColorPickPointerGFX.Width / 2);
            Canvas.SetTop(ColorPickPointerGFX, Canvas.GetTop(ColorPickPointer) - ColorPickPointerGFX.Height / 2);
        }

        /// <summary>
        /// Clamps only vertically. The pointer's top may reach the bottom edge itself, which lets
        /// UpdateGradientPicker reach brightness 0.
        /// </summary>
        private void ConstraintGradientPointer()
        {
            double gradientRectangleY = Canvas.GetTop(GradientRectangle);
            double gradientRectangleHeight = GradientRectangle.Height;
            if (Canvas.GetTop(GradientPointer) < gradientRectangleY) Canvas.SetTop(GradientPointer, gradientRectangleY);
            if (Canvas.GetTop(GradientPointer) > gradientRectangleY + gradientRectangleHeight)
                Canvas.SetTop(GradientPointer, gradientRectangleY + gradientRectangleHeight);
            Canvas.SetLeft(GradientPointerGFX, Canvas.GetLeft(GradientPointer)-GradientPointerGFX.Width/2);
            Canvas.SetTop(GradientPointerGFX, Canvas.GetTop(GradientPointer) - GradientPointerGFX.Height/2);
        }

        /// <summary>
        /// Returns the pointer position relative to the colour map image.
        /// </summary>
        private Point GetColorPickPointer()
        {
            double xOffset = Canvas.GetLeft(ColorPickPointer) - Canvas.GetLeft(ColorMapImage);
            double yOffset = Canvas.GetTop(ColorPickPointer) - Canvas.GetTop(ColorMapImage);
            return new Point(xOffset, yOffset);
        }

        /// <summary>
        /// Fills the gradient rectangle from the colour at offset 0 to black at offset 1. A grey
        /// input (R = G = B) uses white at the start, because a grey carries no hue to show.
        /// </summary>
        private void UpdateGradient(Color color)
        {
            LinearGradientBrush colorGradient = new LinearGradientBrush();
            GradientStop colorGradientStop = new GradientStop();
            if (color.R == color.G && color.G == color.B && color.B == color.R)
            {
                colorGradientStop.Color = Colors.White;
            }
            else
            {
                colorGradientStop.Color = color;
            }
            colorGradientStop.Offset = 0;
            colorGradient.GradientStops.Add(colorGradientStop);
            GradientStop darknessGradientStop = new GradientStop();
            darknessGradientStop.Color = Colors.Black;
            darknessGradientStop.Offset = 1;
            colorGradient.GradientStops.Add(darknessGradientStop);
            GradientRectangle.Fill = colorGradient;
        }

        private void UpdateColorPicker()
        {
            // Example: an x offset of 127.5 gives 127.5 / 255 × 360 = 180°, and a y offset of 51
            // gives saturation 1 - 0.2 = 0.8.
            colorHSB.Hue = (Canvas.GetLeft(ColorPickPointer) - Canvas.GetLeft(ColorMapImage)) / 255 * 360;
            colorHSB.Saturation = 1 - (Canvas.GetTop(ColorPickPointer) - Canvas.GetTop(ColorMapImage)) / 255;
            // The gradient is drawn from the same hue and saturation at full brightness, so its
            // start shows the undimmed colour.
            ColorHSB colorHSBGradient = new ColorHSB(colorHSB.Hue, colorHSB.Saturation, 1);
            UpdateGradient(ColorHSB.HSBtoRGB(colorHSBGradient));
        }

        private void UpdateGradientPicker()
        {
            // Top gives 1 and bottom gives 0. Example: height 256 with offset 64 gives 0.75.
            colorHSB.Brightness = 1 - (Canvas.GetTop(GradientPointer) - Canvas.GetTop(GradientRectangle)) / GradientRectangle.Height;
        }

        private void UpdateColor()
        {
            // Converts a copy of the field's three values, then updates the preview box.
            ColorHSB colorHSB = new ColorHSB(this.colorHSB.Hue, this.colorHSB.Saturation, this.colorHSB.Brightness);
            selectedColor = ColorHSB.HSBtoRGB(colorHSB);
            ColorPreviewBox.Background = GetBrush();
        }

        /// <summary>
        /// Text is not overwritten while the user has focus in ColorHex. color_hex copies the text
        /// in either case, so while typing it holds the typed value.
        /// </summary>
        private void UpdateInfo()
        {
            ignoreTextChangeEvent = true;
            if (!ColorHex.IsFocused)
            {
                ColorHex.Text = ToString();
            }
            color_hex = ColorHex.Text;
            ignoreTextChangeEvent = false;
        }

        /// <summary>
        /// Tests each character on its own and removes every occurrence of one that fails. Example:
        /// "12a3" with the digit pattern becomes "123".
        /// </summary>
        private String FilterByRegex(String text, String regex)
        {
            String result = text;
            foreach (char c in text)
            {
                if (!Regex.IsMatch(c.ToString(), regex))
                {
                    result = result.Replace(c.ToString(), "");
                }
            }
            return result;
        }

        /// <summary>
        /// Strips non-digits and replaces values above 255, or too long to parse, with "255".
        /// Writing Text re-raises this handler with the cleaned value. Empty text is left alone.
        /// </summary>
        private void RgbTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ignoreTextChangeEvent) return;
            TextBox textbox = sender as TextBox;
            if (!String.IsNullOrEmpty(textbox.Text))
            {
                if (!Regex.IsMatch(textbox.Text, "^[0-9]+$"))
                {
                    textbox.Text = FilterByRegex(textbox.Text, "^[0-9]+$");
                    textbox.CaretIndex = textbox.Text.Length;
                    return;
                }
                int i;
                // Values are clamped to 255, the largest byte channel value, and so are digit
                // strings too long for an int.
                if (!int.TryParse(textbox.Text, out i) || i > 255)
                {
                    textbox.Text = "255";
                    textbox.CaretIndex = textbox.Text.Length;
                    return;
                }
            }
        }

        private void ColorHex_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ignoreTextChangeEvent) return;
            TextBox textbox = sender as TextBox;
            // An empty box is reset to "#", and the caret is placed after it.
            if (String.IsNullOrEmpty(textbox.Text))
            {
                textbox.Text = "#";
                textbox.CaretIndex = textbox.Text.Length;
                return;
            }
            // Invalid input is filtered and written back, which raises TextChanged again and
            // processes the cleaned text. FilterByRegex checks each single character, so only
            // characters that are neither "#" nor hex digits are removed.
            if (!String.IsNullOrEmpty(textbox.Text) && !Regex.IsMatch(textbox.Text,@"^#([a-fA-F0-9]{0,6})$"))
            {
                textbox.Text = FilterByRegex(textbox.Text, @"^[#a-fA-F0-9]$");
                textbox.CaretIndex = textbox.Text.Length;
                return;
            }
            string hexColor = textbox.Text;
            // Short input is padded with zeros before loading. Example: "#F8" becomes "#F80000",
            // and "#" alone becomes "#000000".
            while(hexColor.Length < 7)
            {
                hexColor += "0";
            }
            LoadColor((Color)ColorConverter.ConvertFromString(hexColor));
        }

        /// <summary>
        /// Taking focus away from ColorHex lets UpdateInfo rewrite it with the full hex form of the
        /// current colour.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ColorPickerCanvas.Focus();
            UpdateInfo();
            UpdateColor();
        }

        /// <summary>
        /// Strips "#", "*" and "." from color_hex. Example: "#336699" is sent as "c 0x336699", and
        /// the same hex is stored as SetColor.
        /// </summary>
        private void set_color_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (currentSerial.IsOpen)
                {
                    var str = color_hex.Trim('#', '*', '.');
                    currentSerial.WriteLine("c 0x" + str);

                    Properties.Settings.Default.SetColor = color_hex.Trim('#', '*', '.');
                    sendLine = "c 0x" + str;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Turning on sends "b 50", then resends the stored effect and colour, and sets sendLine to
        /// the stored brightness. If the board echoes each command, those echoes differ from
        /// sendLine, so AddToList writes the stored brightness. Turning off sends "b 0".
        /// </summary>
        private void on_off_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (currentSerial.IsOpen)
                {

                    if (on_off.IsChecked == true)
                    {
                        Properties.Settings.Default.PowerForeground = "#58db00";
                        currentSerial.WriteLine("b 50");


                        set_effect.SelectedIndex = Properties.Settings.Default.SelectEffect;

                        currentSerial.WriteLine("m " + Properties.Settings.Default.SelectEffect);
                        currentSerial.WriteLine("c 0x" + Properties.Settings.Default.SetColor);

                        sendLine = "b " + Properties.Settings.Default.LastSettingBrightness;
                    }
                    if (on_off.IsChecked == false)
                    {
                        Properties.Settings.Default.PowerForeground = "#FF5555";
                        currentSerial.WriteLine("b " + 0);

                        sendLine = "b " + 0;
                    }

                    Properties.Settings.Default.PowerSet = (bool)on_off.IsChecked;
                }
            }
            catch
            {

            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Opens the About window, or restores and activates it if one is already open.
            ShowWindow("AboutWindow");
        }

        private void settings_Click(object sender, RoutedEventArgs e)
        {
            ShowWindow("Settings");
        }

        /// <summary>
        /// Matches the text after the last "." of each open window's ToString against className. If
        /// none matches, it creates the named window with this one as owner; if one matches, it
        /// restores and activates it. A name not in the switch does nothing.
        /// </summary>
        private void ShowWindow(string className)
        {
            bool exists = false;
            System.Windows.Window thisWindow = null;
            try
            {
                foreach (System.Windows.Window window in Application.Current.Windows)
                {
                    string[] temp = window.ToString().Split('.');
                    string windowName = temp[temp.Length - 1];
                    if (windowName == className)
                    {
                        exists = true;
                        thisWindow = window;
                        break;
                    }


                }
                if (!exists)
                {
                    switch (className)
                    {
                        case "AboutWindow":
                            AboutWindow about = new AboutWindow();
                            about.Owner = this;
                            about.Show();
                            break;
                        case "Settings":
                            Settings s = new Settings();
                            s.Owner = this;
                            s.Show();
                            break;
                        case "Upload":
                            Upload up = new Upload();
                            up.Owner = this;
                            up.Show();
                            break;
                        case "Flash":
                            Flash f = new Flash();
                            f.Owner = this;
                            f.Show();
                            break;
                    }
                }
                if (exists)
                {
                    foreach (System.Windows.Window window in Application.Current.Windows)
                    {
                        string[] temp = window.ToString().Split('.');
                        string windowName = temp[temp.Length - 1];
                        if (windowName == className)
                        {
                            thisWindow.WindowState = WindowState.Normal;
                            thisWindow.Activate();
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error Occured While Showing Window.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            
        }
        /// <summary>
        /// Snapshot of owned windows taken at minimise and used to show them again on restore.
        /// </summary>
        private System.Windows.Window[] childWindows;

        /// <summary>
        /// On minimise, records the owned windows. On normal or maximised, sets each recorded
        /// window to Normal and shows it. Any failure shows an information box and returns.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            try
            {
                if (WindowState.Minimized == WindowState)
                {
                    childWindows = new System.Windows.Window[OwnedWindows.Count];
                    for (int i = 0; i < OwnedWindows.Count; i++)
                    {
                        childWindows[i] = OwnedWindows[i];
                    }
                }
                else if (WindowState.Maximized == WindowState || WindowState.Normal == WindowState)
                {
                    if (childWindows != null)
                    {
                        foreach (var cWin in childWindows)
                        {
                            cWin.WindowState = WindowState.Normal;
                            cWin.Show();
                        }
                    }
                }
            }
            catch
            {
                System.Windows.MessageBox.Show("Unknown problem occured while dashboard was changing state.", "Example Corp", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
        }






        /// <summary>
        /// Closes the port and resets the gate so the uploader can use the same port. It then
        /// flashes "rom.hex", resolved against the current directory, to a Nano R3 on the selected
        /// port. Example: progress 0.5 logs "Programming progress: 50.0% ...".
        /// </summary>
        private void Upload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (currentSerial.IsOpen)
                {
                    currentSerial.Close();
                    runThread.Reset();
                }

                var logger = new ArduinoSketchUploaderLogger();

                var options = new ArduinoUploader.ArduinoSketchUploaderOptions
                {
                    FileName = Path.GetFullPath("rom.hex"),
                    PortName = port_combobox.Text,
                    ArduinoModel = ArduinoUploader.Hardware.ArduinoModel.NanoR3
                };

                var progress = new Progress<double>(p => { logger.Info(String.Format("Programming progress: {0:F1}% ...", p * 100)); });

                var uploader = new ArduinoUploader.ArduinoSketchUploader(options, logger, progress);

                try
                {
                    uploader.UploadSketch();
                    // The Upload window opens only after UploadSketch returns without throwing.
                    ShowWindow("Upload");

                }
                catch (ArduinoUploader.ArduinoUploaderException)
                {
                    status_msg.Foreground = Brushes.IndianRed;
                    status_msg.Text = "Error flash";
                }
                catch (Exception ex)
                {
                    logger.Error(String.Format("Unexpected exception: {0}!", ex.Message), ex);
                    status_msg.Foreground = Brushes.OrangeRed;
                    status_msg.Text = "Error: " + ex.Message;
                }
            }
            catch
            {

            }
        }



        /// <summary>
        /// Sends "f " and sets sendLine to "fc", the reply AddToList expects, so a matching echo
        /// triggers no resend. It then decrements the eeprom setting, sets eepromColor to "#FF5555"
        /// once it falls below 100, and opens the Flash window.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            currentSerial.WriteLine("f ");
            sendLine = "fc";

            Properties.Settings.Default.eeprom = Properties.Settings.Default.eeprom - 1;


            if (Properties.Settings.Default.eeprom < 100)
            {
                Properties.Settings.Default.eepromColor = "#FF5555";
            }
            ShowWindow("Flash");

        }

        /// <summary>
        /// Passes each uploader log level to an NLog logger named "ArduinoSketchUploader"; Error
        /// hands over the exception together with the message.
        /// </summary>
        private class ArduinoSketchUploaderLogger : ArduinoUploader.IArduinoUploaderLogger
        {
            private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("ArduinoSketchUploader");

            public void Error(string message, Exception exception)
            {
                Logger.Error(exception, message);
            }

            public void Warn(string message)
            {
                Logger.Warn(message);
            }

            public void Info(string message)
            {
                Logger.Info(message);
            }

            public void Debug(string message)
            {
                Logger.Debug(message);
            }

            public void Trace(string message)
            {
                Logger.Trace(message);
            }
        }
    }
}
