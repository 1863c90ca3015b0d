// Stand-in for the device's accelerometer (Windows.Devices.Sensors) and for
// Windows.Foundation.TypedEventHandler. The readings are the lines typed on standard input,
// each "x y z" in g, raised on a background thread as the sensor does; other lines are ignored.
using System;
using System.Globalization;
using System.Threading;
using Windows.Foundation;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Devices.Sensors
{
    /// <summary>
    /// Unlike the Windows class, this reading has no Timestamp.
    /// </summary>
    public class AccelerometerReading
    {
        public double AccelerationX { get; internal set; }
        public double AccelerationY { get; internal set; }
        public double AccelerationZ { get; internal set; }
    }

    public class AccelerometerReadingChangedEventArgs
    {
        public AccelerometerReading Reading { get; internal set; }
    }

    public class Accelerometer
    {
        TypedEventHandler<Accelerometer, AccelerometerReadingChangedEventArgs> readingChanged;
        Thread reader;

        public static Accelerometer GetDefault()
        {
            // This stub always returns a new sensor, while Windows returns null when the device
            // has no accelerometer.
            return new Accelerometer();
        }

        public event TypedEventHandler<Accelerometer, AccelerometerReadingChangedEventArgs> ReadingChanged
        {
            add
            {
                readingChanged += value;
                if (reader != null)
                    return;
                reader = new Thread(ReadInput) { IsBackground = true };
                reader.Start();
            }
            remove { readingChanged -= value; }
        }

        void ReadInput()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                double[] g = new double[3];
                bool read = parts.Length == 3;
                for (int i = 0; read && i < 3; i++)
                    read = double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out g[i]);
                if (!read)
                    continue;

                AccelerometerReading reading = new AccelerometerReading { AccelerationX = g[0], AccelerationY = g[1], AccelerationZ = g[2] };
                readingChanged?.Invoke(this, new AccelerometerReadingChangedEventArgs { Reading = reading });
            }
        }
    }
}
