// Stand-in for the ArduinoUploader library, which no package registry here serves. It speaks no
// bootloader protocol and writes nothing to the board: it checks every record of the Intel HEX
// file, opens and closes the serial port, and reports progress and log lines as it goes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;

namespace ArduinoUploader.Hardware
{
    public enum ArduinoModel
    {
        NanoR3
    }
}

namespace ArduinoUploader
{
    public interface IArduinoUploaderLogger
    {
        void Error(string message, Exception exception);
        void Warn(string message);
        void Info(string message);
        void Debug(string message);
        void Trace(string message);
    }

    public class ArduinoUploaderException : Exception
    {
        public ArduinoUploaderException(string message) : base(message)
        {
        }
    }

    public class ArduinoSketchUploaderOptions
    {
        public string FileName { get; set; }
        public string PortName { get; set; }
        public Hardware.ArduinoModel ArduinoModel { get; set; }
    }

    public class ArduinoSketchUploader
    {
        private readonly ArduinoSketchUploaderOptions options;
        private readonly IArduinoUploaderLogger logger;
        private readonly IProgress<double> progress;

        public ArduinoSketchUploader(ArduinoSketchUploaderOptions options, IArduinoUploaderLogger logger, IProgress<double> progress)
        {
            this.options = options;
            this.logger = logger;
            this.progress = progress;
        }

        public void UploadSketch()
        {
            logger.Info("Reading " + options.FileName + " for " + options.ArduinoModel + "...");
            if (!File.Exists(options.FileName))
            {
                throw Fail("File not found: " + options.FileName);
            }
            List<byte[]> records = new List<byte[]>();
            bool ended = false;
            foreach (string line in File.ReadAllLines(options.FileName))
            {
                if (line.Trim().Length == 0) continue;
                if (ended) throw Fail("Record after the end record: " + line);
                byte[] record = ParseRecord(line.Trim());
                ended = record[3] == 1;
                records.Add(record);
            }
            if (!ended) throw Fail("No end record in " + options.FileName);

            logger.Info("Opening port " + options.PortName + "...");
            SerialPort port = new SerialPort(options.PortName);
            try
            {
                port.Open();
            }
            catch (Exception ex)
            {
                throw Fail("Can't open port " + options.PortName + ": " + ex.Message);
            }
            try
            {
                for (int i = 0; i < records.Count; i++)
                {
                    logger.Trace("Record " + (i + 1) + " of " + records.Count);
                    progress.Report((double)(i + 1) / records.Count);
                }
            }
            finally
            {
                port.Close();
            }
            logger.Info("Checked " + records.Count + " records.");
        }

        // A record is ":" then byte count, address (two bytes), type, data and checksum, all in
        // hex; all its bytes add up to zero modulo 256.
        private byte[] ParseRecord(string line)
        {
            if (line[0] != ':' || line.Length < 11 || line.Length % 2 == 0)
            {
                throw Fail("Not a record: " + line);
            }
            byte[] record = new byte[(line.Length - 1) / 2];
            int sum = 0;
            for (int i = 0; i < record.Length; i++)
            {
                if (!byte.TryParse(line.Substring(1 + i * 2, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out record[i]))
                {
                    throw Fail("Not hex: " + line);
                }
                sum += record[i];
            }
            if (record[0] != record.Length - 5) throw Fail("Wrong byte count: " + line);
            if (record[3] > 5) throw Fail("Unknown record type: " + line);
            if (sum % 256 != 0) throw Fail("Wrong checksum: " + line);
            return record;
        }

        private ArduinoUploaderException Fail(string message)
        {
            logger.Error(message, null);
            return new ArduinoUploaderException(message);
        }
    }
}
