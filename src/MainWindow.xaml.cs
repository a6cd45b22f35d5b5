/*
 * Lets the user run a device over a serial port. Loading the window lists the ports and disables
 * the controls. Connecting opens the chosen port at 9600 baud and starts a 100 ms timer. On each
 * tick the timer sends a 9-character frame: eight H/L output states followed by one analog channel
 * digit. It then reads the reply into four digital input boxes and an analog value with its
 * voltage. The digitalOut array is the state that the eight toggle buttons write and the tick
 * reads. Disconnecting or closing the window sends all-low outputs before the port is closed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.IO.Ports;

namespace Modul_A_WPF
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created once and reused on every connect; port name, baud rate and handshake lines are
        /// set just before each Open.
        /// </summary>
        SerialPort serialPort = new SerialPort();
        /// <summary>
        /// A DispatcherTimer raises Tick on the UI thread, so Timer_Tick can write to the text
        /// boxes directly.
        /// </summary>
        DispatcherTimer timer;
        /// <summary>
        /// Output states indexed 0–7; index i becomes character i of the frame sent each tick, true
        /// as 'H' and false as 'L'.
        /// </summary>
        bool[] digitalOut = new bool[8];

        public MainWindow()
        {
            InitializeComponent();

            // Only configured here; it is started in ButtonVerbinden_Click after the port has
            // opened.
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(100);
            timer.Tick += new EventHandler(Timer_Tick);
        }

        private void WindowModulA_Loaded(object sender, RoutedEventArgs e)
        {
            buttonVerbinden.IsEnabled = false;
            buttonTrennen.IsEnabled = false;
            buttonDA0.IsEnabled = false;
            buttonDA1.IsEnabled = false;
            buttonDA2.IsEnabled = false;
            buttonDA3.IsEnabled = false;
            buttonDA4.IsEnabled = false;
            buttonDA5.IsEnabled = false;
            buttonDA6.IsEnabled = false;
            buttonDA7.IsEnabled = false;
            groupBoxKanal.IsEnabled = false;

            // Array.Sort compares strings, not port numbers, so "COM10" sorts before "COM2".
            string[] port_names = SerialPort.GetPortNames();
            Array.Sort(port_names);

            // With no ports found, the combo box stays empty and the connect button stays
            // disabled, so no connection can be attempted.
            if (port_names.Length > 0)
            {
                foreach (string n in port_names)
                    comboBoxPort.Items.Add(n);
                comboBoxPort.SelectedIndex = 0;
                buttonVerbinden.IsEnabled = true;
            }

            for (int i = 0; i < 8; i++)
                digitalOut[i] = false;
        }

        private void WindowModulA_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Eight 'L' characters are written so the outputs are driven low before the port is
            // released.
            if (serialPort.IsOpen)
            {
                serialPort.Write("LLLLLLLL");
                serialPort.Close();
            }
        }

        private void ButtonVerbinden_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The controls are switched to the connected state before Open. If Open throws,
                // the catch block switches every one back.
                comboBoxPort.IsEnabled = false;
                buttonVerbinden.IsEnabled = false;
                buttonTrennen.IsEnabled = true;
                buttonDA0.IsEnabled = true;
                buttonDA1.IsEnabled = true;
                buttonDA2.IsEnabled = true;
                buttonDA3.IsEnabled = true;
                buttonDA4.IsEnabled = true;
                buttonDA5.IsEnabled = true;
                buttonDA6.IsEnabled = true;
                buttonDA7.IsEnabled = true;
                groupBoxKanal.IsEnabled = true;

                serialPort.PortName = comboBoxPort.Text;
                serialPort.BaudRate = 9600;
                serialPort.DtrEnable = false;
                serialPort.RtsEnable = true;
                serialPort.Open();

                // Started only after Open succeeds, so ticks never run against a port that failed
                // to open.
                timer.Start();
            }
            catch
            {
                comboBoxPort.IsEnabled = true;
                buttonVerbinden.IsEnabled = true;
                buttonTrennen.IsEnabled = false;
                buttonDA0.IsEnabled = false;
                buttonDA1.IsEnabled = false;
                buttonDA2.IsEnabled = false;
                buttonDA3.IsEnabled = false;
                buttonDA4.IsEnabled = false;
                buttonDA5.IsEnabled = false;
                buttonDA6.IsEnabled = false;
                buttonDA7.IsEnabled = false;
                groupBoxKanal.IsEnabled = false;
                MessageBox.Show("Die Schnittstelle konnte nicht geöffnet werden!");
            }
        }

        private void ButtonTrennen_Click(object sender, RoutedEventArgs e)
        {
            comboBoxPort.IsEnabled = true;
            buttonVerbinden.IsEnabled = true;
            buttonTrennen.IsEnabled = false;
            buttonDA0.IsEnabled = false;
            buttonDA1.IsEnabled = false;
            buttonDA2.IsEnabled = false;
            buttonDA3.IsEnabled = false;
            buttonDA4.IsEnabled = false;
            buttonDA5.IsEnabled = false;
            buttonDA6.IsEnabled = false;
            buttonDA7.IsEnabled = false;
            groupBoxKanal.IsEnabled = false;

            // Stopping the timer before Close keeps a tick from running between the final write
            // and the close.
            timer.Stop();
            serialPort.Write("LLLLLLLL");
            serialPort.Close();
            textBoxAEWert.Text = "0000";
            textBoxAESpannung.Text = "0,00 V";
            // Clearing the states means the next connection starts with all outputs low, matching
            // the "L" texts set below.
            for (int i = 0; i < 8; i++)
                digitalOut[i] = false;
            textBoxDA0.Text = "L";
            textBoxDA1.Text = "L";
            textBoxDA2.Text = "L";
            textBoxDA3.Text = "L";
            textBoxDA4.Text = "L";
            textBoxDA5.Text = "L";
            textBoxDA6.Text = "L";
            textBoxDA7.Text = "L";
        }

        /// <summary>
        /// Each DA button only flips its flag and the H/L text. The device sees the change in the
        /// frame sent on the next timer tick, within about 100 ms.
        /// </summary>
        private void ButtonDA0_Click(object sender, RoutedEventArgs e)
        {
            digitalOut[0] = !digitalOut[0];
            if (digitalOut[0])
                textBoxDA0.Text = "H";
            else
                textBoxDA0.Text = "L";
        }

        private void ButtonDA1_Click(object sender, RoutedEventArgs e)
        {
            digitalOut[1] = !digitalOut[1];
            if (digitalOut[1])
                textBoxDA1.Text = "H";
            else
                textBoxDA1.Text = "L";
        }

        private void ButtonDA2_Click(object sender, RoutedEventArgs e)
        {
            digitalOut[2] = !digitalOut[2];
            if (digitalOut[2])
                textBoxDA2.Text = "H";
            else
                textBoxDA2.Text = "L";
        }

        private void ButtonDA3_Click(object sender, RoutedEventArgs e)
        {
            digitalOut[3] = !digitalOut[3];
            if (digitalOut[3])
                textBoxDA3.Text = "H";
            else
                textBoxDA3.Text = "L";
        }

        private void ButtonDA4_Click(object sender, RoutedEventArgs e)
        {
            digitalOut[4] = !digitalOut[4];
            if (digitalOut[4])
                textBoxDA4.Text = "H";
            else
                textBoxDA4.Text = "L";
        }

        private void ButtonDA5_Click(object sender, RoutedEventArgs e)
        {
            digitalOut[5] = !digitalOut[5];
            if (digitalOut[5])
                textBoxDA5.Text = "H";
            else
                textBoxDA5.Text = "L";
        }

        private void ButtonDA6_Click(object sender, RoutedEventArgs e)
        {
            digitalOut[6] = !digitalOut[6];
            if (digitalOut[6])
                textBoxDA6.Text = "H";
            else
                textBoxDA6.Text = "L";
        }

        private void ButtonDA7_Click(object sender, RoutedEventArgs e)
        {
            digitalOut[7] = !digitalOut[7];
            if (digitalOut[7])
                textBoxDA7.Text = "H";
            else
                textBoxDA7.Text = "L";
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // The byte count is taken before this tick's frame is written. The reply read below is
            // therefore what had already arrived, not the answer to the frame sent now.
            int anzahlBytes = serialPort.BytesToRead;
            char[] buffer = new char[9];
            // At least 8 slots, so reply[0..7] can be indexed even when nothing was received.
            // Unfilled slots hold '\0', which shows as "L".
            char[] reply = new char[Math.Max(anzahlBytes, 8)];
            textBoxAEWert.Text = "";
            string strAIn = "";

            if (serialPort.IsOpen)
            {
                for (int i = 0; i < 8; i++)
                {
                    if (digitalOut[i])
                        buffer[i] = 'H';
                    else
                        buffer[i] = 'L';
                }
                
                // buffer[8] is the selected analog channel, '0' to '3'. If no radio button is
                // checked it keeps its default '\0'.
                if (radioButtonA0.IsChecked == true)
                    buffer[8] = '0';
                if (radioButtonA1.IsChecked == true)
                    buffer[8] = '1';
                if (radioButtonA2.IsChecked == true)
                    buffer[8] = '2';
                if (radioButtonA3.IsChecked == true)
                    buffer[8] = '3';

                serialPort.Write(buffer, 0, 9);

                if (anzahlBytes > 0)
                    serialPort.Read(reply, 0, anzahlBytes);
                
                // Characters 0–3 of the reply are the digital inputs DE0–DE3. Anything other than
                // 'H' is shown as "L".
                if (reply[0] == 'H')
                    textBoxDE0.Text = "H";
                else
                    textBoxDE0.Text = "L";

                if (reply[1] == 'H')
                    textBoxDE1.Text = "H";
                else
                    textBoxDE1.Text = "L";

                if (reply[2] == 'H')
                    textBoxDE2.Text = "H";
                else
                    textBoxDE2.Text = "L";
                
                if (reply[3] == 'H')
                    textBoxDE3.Text = "H";
                else
                    textBoxDE3.Text = "L";

                // Characters 4–7 are taken as the analog reading in text form, for example "0512".
                for (int i = 4; i < 8; i++)
                    strAIn += reply[i].ToString();


                try
                {
                    // If the four characters don't convert to an integer, the catch shows "0000"
                    // and leaves the last voltage text unchanged.
                    int i = Convert.ToInt32(strAIn);

                    // Maps a 0–1023 reading onto 0–5 V, for example 512 × 5 / 1023 ≈ 2.50 V and
                    // 1023 gives 5.00 V.
                    double Spannung = (double)i * 5 / 1023;

                    textBoxAEWert.Text = strAIn;
                    textBoxAESpannung.Text = String.Format("{0:F} V", Spannung);
                }
                catch
                {
                    textBoxAEWert.Text = "0000";
                }
            }
        }
    }
}
