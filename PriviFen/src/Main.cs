/*
 * Connects to a measuring instrument through the device gateway, then swaps test data with a local
 * TCP peer on port 4444. Main calls InitAll, which blocks while a worker thread waits for a
 * device; StartClient opens the socket only if a device was registered. The handshake sends the
 * device type and reads back a direction word. "RECEIVE" makes the program read the instrument's
 * database, flatten it into the Customer/DeviceDto/MeasurementDto/MeasurementStepDto tree and send
 * it as length-prefixed JSON. Any other reply makes it read JSON from the peer and write customers
 * and devices back to the instrument, through the shared actDevice field.
 */
using GM.IZYIONIQ.Contracts;
using GM.IZYIONIQ.Contracts.Device;
using GM.IZYIONIQ.Contracts.DeviceData;
using GM.IZYIONIQ.DeviceData;
using GM.IZYIONIQ.DeviceData.Sequences;
using GM.IZYIONIQ.DeviceGateway;
using GM.IZYIONIQ.Unity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace PriviFen
{
    /// <summary>
    /// JSON shape of one customer in both directions; JsonSerializer uses the property names as
    /// written, so these lowercase names are the wire keys.
    /// </summary>
    class Customer
    {
        public string identification { get; set; }

        public string name { get; set; }

        public string city { get; set; }

        public string street { get; set; }

        public string zip { get; set; }

        /// <summary>
        /// Filled by readData only with devices that carry a matching test definition;
        /// createStructure turns each entry back into an instrument device item.
        /// </summary>
        public List<DeviceDto> devices { get; set; }
    }

    /// <summary>
    /// One tested device plus its test data; each matching test definition on a device yields its
    /// own DeviceDto, so a device with both definitions appears twice.
    /// </summary>
    class DeviceDto
    {
        public string identification { get; set; }

        public string name { get; set; }

        public string nextTestingDate { get; set; }

        public string testingDate { get; set; }

        public string testingDeviceType { get; set; }

        public string testingDeviceManufacturer { get; set; }

        /// <summary>
        /// Formatted with ToShortDateString, so the text follows the current culture's short date
        /// pattern.
        /// </summary>
        public string testingCalibrationDate { get; set; }

        public string serialno { get; set; }
        public string protectionClass { get; set; }
        public string manufacturer { get; set; }
        public string typ { get; set; }
        public string department { get; set; }

        /// <summary>
        /// The property name, spelled as it is, is the JSON key the peer must use.
        /// </summary>
        public List<MeasurementDto> measurments { get; set; }
    }
    /// <summary>
    /// One test run; readData adds exactly one per DeviceDto.
    /// </summary>
    class MeasurementDto
    {
        public string result { get; set; }

        public string tester { get; set; }

        /// <summary>
        /// Set from Testtime.ToString(), so the format depends on the current culture.
        /// </summary>
        public string testdate { get; set; }
        public string name { get; set; }

        public List<MeasurementStepDto> measurementSteps { get; set; }

    }
    /// <summary>
    /// One line of a test: a sight-check question, a measured step or a control step, each with its
    /// result as the enum name text.
    /// </summary>
    class MeasurementStepDto
    {
        public string name { get; set; }

        public string measurementData { get; set; }

        public string result { get; set; }

        public string representation { get; set; }

        /// <summary>
        /// Stays 0 unless an automatic measurement tuple supplied a matching value, which includes
        /// all sight-check and control steps.
        /// </summary>
        public int precision { get; set; }
    }

    /// <summary>
    /// Root object of the JSON exchanged with the peer; readData serializes it and the receiving
    /// path deserializes into it.
    /// </summary>
    class MeterResultData
    {
        public List<Customer> customers { get; set; }
    }
    class Program
    {

        public event EventHandler<List<IHardwareDevice>> DevicesRefreshed;

        private DeviceGateway _gateway;

        /// <summary>
        /// Replaced with the full device list on each ConnectionsChanged event.
        /// </summary>
        private static IEnumerable<IHardwareDevice> _connectedDevices { get; set; }

        /// <summary>
        /// Sent as the first handshake message; it becomes "SECUTEST" only when a Secutest
        /// instrument is found, otherwise it keeps this default.
        /// </summary>
        private string deviceType = "notDefined";
        /// <summary>
        /// Written by the gateway event handler on the worker thread and read by InitAll after
        /// Join, so the Join is what makes the value visible here.
        /// </summary>
        private IVirtualDevice actDevice;

        [STAThread]
        static void Main()
        {
            Program p = new Program();
            p.InitAll();
        }

        /// <summary>
        /// Resets the log, waits synchronously for the gateway thread, and starts the socket
        /// exchange only when a device was registered.
        /// </summary>
        void InitAll()
        {
            string workingDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "e-protokolle");
            // Deleting before adding the listener makes each run start with a fresh log file.
            File.Delete(workingDir + "/gossen.log");
            Trace.Listeners.Add(new TextWriterTraceListener(workingDir + "/gossen.log"));
            Trace.AutoFlush = true;
            Trace.WriteLine("GARNEVEL: Version 0.1");
            Trace.WriteLine("GARNEVEL: Messgerät wird gesucht");
            // Start followed straight by Join runs InitGateway on another thread while this thread
            // waits for it to finish.
            Thread gatewayThread = new Thread(new ThreadStart(InitGateway));
            gatewayThread.Start();
            gatewayThread.Join();
            // Null means no device reported a serial number within the wait in InitGateway, so the
            // program ends without opening a socket.
            if (actDevice == null)
            {
                return;
            }
            StartClient();

        }
        /// <summary>
        /// Gateway initialisieren
        /// </summary>
        private void InitGateway()
        {
            // Captured by the event handler below, which is how a callback on the gateway's side
            // ends the polling loop.
            bool stopFlag = false;
            int cnt = 0;
            try
            {
                // If getting the gateway instance throws, the exception is only logged and
                // _gateway stays null, so the method returns without waiting.
                this._gateway = DeviceGateway.GetInstance;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("exception : {0}", ex.ToString()));
            }
            if (this._gateway != null)
            {
                // The handler must be attached before the loop starts, since only it can set
                // stopFlag and actDevice.
                this._gateway.ConnectionsChanged += (sender, eventArgs) =>
                {
                    Program._connectedDevices = eventArgs.HardwareDevices.ToList();
                    foreach (IHardwareDevice _connectedDevice in Program._connectedDevices)
                    {
                        // Devices without a serial number are skipped; every other device is
                        // registered, so with several devices the last one in the list becomes
                        // actDevice.
                        if (_connectedDevice.SerialNumber != null)
                        {
                            if (_connectedDevice.MeasurementDeviceType == MeasurementDeviceTypes.Secutest)
                            {
                                deviceType = "SECUTEST";
                            }
                            Trace.WriteLine("GARNEVEL: Messgerät gefunden");
                            this.actDevice = this.GetVirtualDevice(_connectedDevice);
                            stopFlag = true;
                        }
                    }
                    // Stops the wait even when this event brought no usable device, so an empty
                    // device list ends the polling at once.
                    if (actDevice == null)
                    {
                        stopFlag = true;
                    }
                };
                // Polls the flag every 1200 ms; cnt reaches 7 after six sleeps, so the wait gives
                // up after about 7.2 seconds without a device.
                while (!stopFlag)
                {
                    cnt++;
                    if (cnt > 6)
                    {
                        return;
                    }
                    Thread.Sleep(1200);
                }
            }
        }
        /// <summary>
        /// Messgerät aus dem gateway holen
        /// </summary>
        /// <param name="hardwareDevice"></param>
        /// <returns></returns>
        internal IVirtualDevice GetVirtualDevice(IHardwareDevice hardwareDevice)
        {
            // Registering the hardware device with the gateway yields the virtual device that the
            // Database reads and writes below go through.
            return this._gateway.Register(hardwareDevice);
        }

        /// <summary>
        /// Runs the handshake and hands the open socket to one of the two transfer methods; the
        /// inner catches log socket-phase errors, and the outer one logs failures in resolving
        /// localhost or creating the socket.
        /// </summary>
        public void StartClient()
        {
            byte[] bytes = new byte[1024];
            try
            {
                IPHostEntry hostEntry = Dns.GetHostEntry("localhost");
                // Only the first address returned for localhost is tried, with its address family
                // used for the socket.
                IPAddress address = hostEntry.AddressList[0];
                IPEndPoint ipEndPoint = new IPEndPoint(address, 4444);
                Trace.WriteLine("GARNEVEL: Kommunikation mit Messgerät aufbauen");
                using Socket sender = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    sender.Connect(ipEndPoint);
                    Trace.WriteLine(string.Format("Socket connected to {0} ", sender.RemoteEndPoint.ToString()));
                    // The device type text is the first message; the peer's reply of up to 1024
                    // bytes decides the direction.
                    byte[] bytesToSend = Encoding.UTF8.GetBytes(deviceType);
                    sender.Send(bytesToSend);
                    int recevedData = sender.Receive(bytes);
                    string direction = Encoding.ASCII.GetString(bytes, 0, recevedData);
                    Trace.WriteLine(string.Format("GARNEVEL: Direction = {0} ", direction));
                    // The word is seen from the peer's side: "RECEIVE" means the peer wants data,
                    // so this program sends; every other reply, including an empty one, leads to
                    // receiving.
                    if (direction == "RECEIVE")
                    {
                        sendDataToEProtokolle(sender);
                    }
                    else
                    {
                        recieveDataFromEProtokolle(sender);
                    }
                }
                catch (ArgumentNullException ex)
                {
                    Trace.WriteLine(string.Format("ArgumentNullException : {0}", ex.ToString()));
                }
                catch (SocketException ex)
                {
                    Trace.WriteLine(string.Format("SocketException: {0}", ex.ToString()));
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("Unexpected exception : {0}", ex.ToString()));
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("exception : {0}", ex.ToString()));
            }
        }
        /// <summary>
        /// Sends the instrument data as one message: a five-digit length prefix followed by the
        /// JSON, then waits for any reply before closing.
        /// </summary>
        private void sendDataToEProtokolle(Socket sender)
        {
            string meterResultData = "";
            byte[] bytes = new byte[1024];
            // Without a device the payload stays empty and the message is just "00000".
            if(actDevice != null)
            {
                meterResultData = readData();

            }
            // The prefix counts string characters, not UTF-8 bytes, so the two match only while
            // the JSON is plain ASCII.
            int length = meterResultData.Length; // Calculate the length of the string
            string lengthStr = length.ToString();
            // Left-pads with zeros to five digits, e.g. a length of 123 becomes "00123"; lengths
            // of 100000 or more keep all their digits and make the prefix longer.
            while (lengthStr.Length < 5)
            {
                lengthStr = "0" + lengthStr;
            }

            byte[] messageBytes = Encoding.UTF8.GetBytes(lengthStr+meterResultData);
            sender.Send(messageBytes);
            // The reply's content is not read; the Receive only blocks until the peer answers or
            // closes, so the shutdown comes after the peer has the data.
            int recevedData = sender.Receive(bytes);
            sender.Shutdown(SocketShutdown.Both);
            sender.Close();
        }

        /// <summary>
        /// Signals readiness, collects one complete JSON document from the peer, and writes its
        /// customers and devices to the instrument.
        /// </summary>
        private void recieveDataFromEProtokolle(Socket sender)
        {
            Trace.WriteLine("Send READY TO RECEIVE");
            byte[] messageBytes = Encoding.UTF8.GetBytes("READY TO RECEIVE");
            sender.Send(messageBytes);
            byte[] bytes = new byte[1024];
            // Receives until the JSON message is complete or the records application closes the
            // connection.
            MemoryStream received = new MemoryStream();
            int recevedDataLength;
            // Receive returning 0 means the peer closed, which also ends the loop with whatever
            // was collected.
            while ((recevedDataLength = sender.Receive(bytes)) > 0)
            {
                received.Write(bytes, 0, recevedDataLength);
                // The whole buffer is parsed again after each chunk; with isFinalBlock false the
                // reader treats running out of bytes as incomplete input rather than an error.
                Utf8JsonReader json = new Utf8JsonReader(received.ToArray(), false, default);
                // Read takes the first token, and TrySkip succeeds only if the rest of that value
                // is in the buffer, so the loop stops right after the closing bracket of the
                // top-level object.
                if (json.Read() && json.TrySkip())
                {
                    break;
                }
            }
            string recevedData = Encoding.UTF8.GetString(received.ToArray());
            Trace.WriteLine(string.Format("data From EProtokolle = {0}", recevedData));
            // Deserialization matches keys to the DTO property names, so the peer's JSON must use
            // the same lowercase keys.
            MeterResultData meterResultData = JsonSerializer.Deserialize<MeterResultData>(recevedData);
            createStructure(meterResultData);
            sender.Shutdown(SocketShutdown.Both);
            sender.Close();
        }

        
        /// <summary>
        /// Reads the instrument's stored data and flattens it into MeterResultData JSON, keeping
        /// only test definitions named "VDE 0702 ZVEH-A" or "VDE 0702 ZVEH-B".
        /// </summary>
        string readData()
        {
             // Through ReadData this is null when the device has no Database.
             IDeviceData deviceData = ReadData(actDevice);
              string meterResultData = "";
             IList<ICustomer> customers = deviceData.Customers;
                IList<ITestEquipment> testEquipments = ((DeviceDataTransferObject)deviceData).TestEquipments;
                TestEquipmentTransferObject testEquipment = null;
            // Only the first test equipment entry is used, and its details are copied onto every
            // exported device.
            if (testEquipments != null && testEquipments.Count > 0)
                testEquipment = (TestEquipmentTransferObject)testEquipments[0];
            MeterResultData meterResult = new MeterResultData();
           meterResult.customers = new List<Customer>();
            Trace.WriteLine("GARNEVEL: Read customers ");
            // With no customers the loop never runs and the method returns an empty string.
            foreach (ICustomer customer1 in customers)
                {
                    Customer customer = new Customer();
                    customer.name = customer1.Name;
                    customer.city = customer1.City;
                    customer.identification = customer1.Identification;
                    customer.street = customer1.Street;
                    customer.zip = customer1.Zip;
                    customer.devices = new List<DeviceDto>();
                    meterResult.customers.Add(customer);
                    // Each customer item is cast to a device object and each device's items are
                    // scanned for test definitions; other item types are skipped by the type
                    // check.
                    foreach (object customerItem in customer1.Items)
                    {
                    DutTransferObject dut = (DutTransferObject)customerItem;
                        foreach (object dutItem in dut.Items)
                        {
                            if (dutItem is ComplexMeasurementDefTransferObject)
                            {
                                ComplexMeasurementDefTransferObject pruefung = (ComplexMeasurementDefTransferObject)dutItem;
                                // A new DeviceDto is created for each matching definition, and it
                                // gets exactly one MeasurementDto.
                                if (pruefung.Name.Equals("VDE 0702 ZVEH-A") || pruefung.Name.Equals("VDE 0702 ZVEH-B"))
                                {
                                    DeviceDto device = new DeviceDto();
                                device.identification = ((GMObjectTransferObject)dut).Identification;
                                device.name = ((GMObjectTransferObject)dut).Name;
                                device.serialno = dut.Serialno;
                                    if (testEquipment != null)
                                    {
                                    device.testingDeviceManufacturer = testEquipment.Manufacturer;
                                    device.testingDeviceType = testEquipment.Type;
                                    device.testingCalibrationDate = testEquipment.CalibrationDate.ToShortDateString();
                                    }
                                device.protectionClass = dut.ProtectionClass;
                                device.manufacturer = dut.Manufacturer;
                                device.typ = dut.Duttype;
                                device.department = dut.Department;
                                device.measurments = new List<MeasurementDto>();
                                    customer.devices.Add(device);
                                    MeasurementDto measurement = new MeasurementDto();
                                    if (!string.IsNullOrEmpty(pruefung.Name))
                                    measurement.name = pruefung.Name;
                                    if (!string.IsNullOrEmpty(pruefung.Tester))
                                    {
                                    measurement.tester = pruefung.Tester;
                                    }
                                    measurement.testdate = pruefung.Testtime.ToString();
                                    device.measurments.Add(measurement);
                                    measurement.measurementSteps = new List<MeasurementStepDto>();
                                    // The definition is cast to its rated form to reach the rated
                                    // steps; each step type maps to MeasurementStepDto rows in a
                                    // different way.
                                    foreach (IMeasurementStepRated measurementStepRated in ((ComplexMeasurementRatedTransferObject)pruefung).MeasurementStepsRated)
                                    {
                                        // Sight checks add one row per question, with the question
                                        // text as name and the result enum's name.
                                        if (measurementStepRated is MeasurementStepRatedSightcheckTransferObject)
                                        {
                                            foreach (IMeasurementStepRatedSightcheckQuestion stepRatedSightcheckQuestion in ((MeasurementStepRatedSightcheckTransferObject)measurementStepRated).MeasurementStepRatedSightcheckQuestion)
                                            {
                                                MeasurementStepDto measurementStepParameters = new MeasurementStepDto();
                                                string question = stepRatedSightcheckQuestion.Question;
                                                MeasurementResult result = stepRatedSightcheckQuestion.Result;
                                            measurementStepParameters.name = question;
                                            measurementStepParameters.result = result.ToString();
                                                measurement.measurementSteps.Add(measurementStepParameters);
                                            }
                                        }
                                        else if (measurementStepRated is MeasurementStepRatedMeasurementTransferObject)
                                        {
                                            MeasurementStepRatedMeasurementTransferObject measurementStepRatedMeasurementTransferObject = (MeasurementStepRatedMeasurementTransferObject)measurementStepRated;
                                            MeasurementStepDto measurementStepParameters = new MeasurementStepDto();
                                            // Measured steps produce a single row; every matching
                                            // value among the tuples overwrites the previous one,
                                            // so the last match wins.
                                            foreach (IMeasurementTupleRated measurementTupleRated in measurementStepRatedMeasurementTransferObject.Items)
                                            {
                                                if (measurementTupleRated is MeasurementTupleRatedAutoTransferObject)
                                                {
                                                    foreach (IRangedValue rangedValue in ((MeasurementTupleRatedAutoTransferObject)measurementTupleRated).Items)
                                                    {
                                                        // Automatic tuples also supply the prefix exponent
                                                        // and the representation; the listed value names
                                                        // pick the values to export.
                                                        if (rangedValue.Name == "SECUTEST_TS1178" || rangedValue.Name == "SECUTEST_TS1162" || rangedValue.Name == "SECUTEST_TS1130" || rangedValue.Name == "SECUTEST_TS1107" || rangedValue.Name == "SECUTEST_TS1209")
                                                        {
                                                            string measurementData = rangedValue.Value;
                                                            measurementStepParameters.precision = rangedValue.Prefix.FactorAsPowerOfTen;
                                                            measurementStepParameters.measurementData = measurementData;
                                                            measurementStepParameters.representation = rangedValue.Representation;
                                                        }
                                                    }
                                                      
                                                }
                                                else if (measurementTupleRated is MeasurementTupleRatedUserTransferObject)
                                                {
                                                    foreach (IRangedValue rangedValue in ((MeasurementTupleRatedUserTransferObject)measurementTupleRated).Items)
                                                    {
                                                        // User-entered tuples only supply the value text, so
                                                        // precision and representation keep whatever an
                                                        // earlier automatic tuple set.
                                                        if (rangedValue.Name == "SECUTEST_TS1178" || rangedValue.Name == "SECUTEST_TS1162" || rangedValue.Name == "SECUTEST_TS1363" || rangedValue.Name == "SECUTEST_TS1209")
                                                        {
                                                            measurementStepParameters.measurementData = rangedValue.Value;
                                                        }
                                                    }
                                                }
                                            }
                                            string stepName = measurementStepRatedMeasurementTransferObject.Name;
                                            MeasurementResult result = ((MeasurementStepRatedTransferObject)measurementStepRatedMeasurementTransferObject).Result;
                                            // Each parameter whose value is "SECUTEST_TS1100"
                                            // appends " umgepolt" to the step name once.
                                            foreach (IMeasurementStepParameter measurementStepParameter in ((MeasurementStepDefTransferObject)measurementStepRatedMeasurementTransferObject)
                                                .MeasurementStepParameter)
                                            {
                                                if (((IMeasurementParameterDef)measurementStepParameter).Value == "SECUTEST_TS1100")
                                                {
                                                    stepName = stepName + " umgepolt";
                                                }
                                            }
                                        measurementStepParameters.name = stepName;
                                        measurementStepParameters.result = result.ToString();

                                        measurement.measurementSteps.Add(measurementStepParameters);
                                        }
                                        else if (measurementStepRated is MeasurementStepRatedControlTransferObject)
                                        {
                                            // Control steps carry only a name and a result, with
                                            // no measured value.
                                            MeasurementStepRatedControlTransferObject measurementStepRatedControl = (MeasurementStepRatedControlTransferObject)measurementStepRated;

                                            MeasurementStepDto measurementStepParameters = new MeasurementStepDto();
                                            MeasurementResult result = ((MeasurementStepRatedTransferObject)measurementStepRatedControl).Result;
                                        measurementStepParameters.name = ((MeasurementStepDefTransferObject)measurementStepRatedControl).Name;
                                        measurementStepParameters.result = result.ToString();

                                            measurement.measurementSteps.Add(measurementStepParameters);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Sits inside the customer loop, so the JSON is rebuilt after each customer
                    // and the value returned is the one built after the last.
                    meterResultData = JsonSerializer.Serialize<MeterResultData>(meterResult);
            }
             
            return meterResultData;
        }

        /// <summary>
        /// Builds new instrument customers and devices from the received DTOs, each with a fresh
        /// Guid, and sends the structure to actDevice; the measurement lists are not carried over.
        /// </summary>
        IDeviceData createStructure(MeterResultData meterResultData)
        {
            IDeviceData devData = Container.CreateDeviceData();
            List<ICustomer> customerList = new List<ICustomer>();
            foreach (Customer xCustomer in meterResultData.customers)
            {
                ICustomer iCustomer = Container.CreateGMObject<ICustomer>();
                ((IGMObject)iCustomer).Guid = new Guid?(Guid.NewGuid());
                ((IGMObject)iCustomer).Identification = xCustomer.identification;
                ((IGMObject)iCustomer).Name = xCustomer.name;
                iCustomer.City = xCustomer.city;
                iCustomer.Zip = xCustomer.zip;
                iCustomer.Street = xCustomer.street;
                customerList.Add(iCustomer);
                // Only device identity and descriptive fields are copied; the testing fields and
                // measurements in DeviceDto are ignored here.
                foreach (DeviceDto device in xCustomer.devices)
                {
                    IDut iDut = Container.CreateGMObject<IDut>();
                    ((IGMObject)iDut).Guid = new Guid?(Guid.NewGuid());
                    ((IGMObject)iDut).Identification = device.identification;
                    ((IGMObject)iDut).Name = device.name;
                    iDut.Duttype = device.typ;
                    iDut.Serialno = device.serialno;
                    iDut.Manufacturer = device.manufacturer;
                    iDut.ProtectionClass = device.protectionClass;
                    iDut.Department = device.department;
                    iDut.ProtectionClass = device.protectionClass;
                    iCustomer.Items.Add(iDut);
                }

            }
            // The built list becomes the whole customer set of the structure passed to SendData.
            devData.Customers = customerList;
            SendData(actDevice, devData);
            return devData;
        }

        /// <summary>
        /// The null-conditional returns null when the device has no Database, rather than reading.
        /// </summary>
        private IDeviceData ReadData(IVirtualDevice device)
        {
            return device.Database?.ReceiveDataStructure(CancellationToken.None);
        }
        /// <summary>
        /// Does nothing when the device has no Database, since the call is skipped by the
        /// null-conditional.
        /// </summary>
        private void SendData(IVirtualDevice device, IDeviceData deviceData)
        {
            device.Database?.SendDataStructure(deviceData, CancellationToken.None);
        }





    }

}
