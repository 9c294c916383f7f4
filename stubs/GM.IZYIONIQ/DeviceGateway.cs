// Stand-in for the device SDK's gateway. The instrument is a device, so it is a plain stand-in
// too: the JSON file that the environment variable IZYIONIQ_DEVICE names is the connected
// instrument, with its serial number, type and database.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GM.IZYIONIQ.Contracts.Device;
using GM.IZYIONIQ.Contracts.DeviceData;
using GM.IZYIONIQ.DeviceData;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace GM.IZYIONIQ.DeviceGateway
{
    public class DeviceGateway
    {
        public static DeviceGateway GetInstance { get; } = new DeviceGateway();

        /// <summary>
        /// Raises the added handler once, on a worker thread, with the instrument that
        /// IZYIONIQ_DEVICE names, or with no device when the variable is unset or the file missing.
        /// </summary>
        public event EventHandler<IConnectionsChangedEventArgs> ConnectionsChanged
        {
            add
            {
                string path = Environment.GetEnvironmentVariable("IZYIONIQ_DEVICE");
                List<IHardwareDevice> devices = new List<IHardwareDevice>();
                if (File.Exists(path))
                {
                    devices.Add(InstrumentFile.Load(path));
                }
                new Thread(() => value(this, new ConnectionsChangedEventArgs { HardwareDevices = devices })) { IsBackground = true }.Start();
            }
            remove { }
        }

        public IVirtualDevice Register(IHardwareDevice hardwareDevice)
        {
            InstrumentFile instrument = (InstrumentFile)hardwareDevice;
            return new VirtualDevice { Database = instrument.Database == null ? null : new InstrumentDatabase { Path = instrument.Path } };
        }
    }

    public class ConnectionsChangedEventArgs : EventArgs, IConnectionsChangedEventArgs
    {
        public IEnumerable<IHardwareDevice> HardwareDevices { get; set; }
    }

    public class VirtualDevice : IVirtualDevice
    {
        public IDeviceDatabase Database { get; set; }
    }

    /// <summary>
    /// The instrument's file. Interface-typed entries carry their class name in "$type".
    /// </summary>
    public class InstrumentFile : IHardwareDevice
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            SerializationBinder = new ClassNameBinder(),
            Converters = { new StringEnumConverter() },
            Formatting = Formatting.Indented
        };

        [JsonIgnore]
        public string Path { get; set; }
        public string SerialNumber { get; set; }
        public MeasurementDeviceTypes MeasurementDeviceType { get; set; }
        public DeviceDataTransferObject Database { get; set; }

        public static InstrumentFile Load(string path)
        {
            InstrumentFile instrument = JsonConvert.DeserializeObject<InstrumentFile>(File.ReadAllText(path), settings);
            instrument.Path = path;
            return instrument;
        }

        public void Save()
        {
            File.WriteAllText(Path, JsonConvert.SerializeObject(this, settings));
        }
    }

    public class InstrumentDatabase : IDeviceDatabase
    {
        public string Path { get; set; }

        public IDeviceData ReceiveDataStructure(CancellationToken cancellationToken)
        {
            return InstrumentFile.Load(Path).Database;
        }

        /// <summary>
        /// The sent customers become the instrument's customers; its test equipment stays.
        /// </summary>
        public void SendDataStructure(IDeviceData deviceData, CancellationToken cancellationToken)
        {
            InstrumentFile instrument = InstrumentFile.Load(Path);
            instrument.Database.Customers = deviceData.Customers;
            instrument.Save();
        }
    }

    /// <summary>
    /// Writes and reads "$type" as the plain class name of a class in this library.
    /// </summary>
    class ClassNameBinder : ISerializationBinder
    {
        public Type BindToType(string assemblyName, string typeName)
        {
            return typeof(InstrumentFile).Assembly.GetTypes().Single(type => type.Name == typeName);
        }

        public void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            assemblyName = null;
            typeName = serializedType.Name;
        }
    }
}
