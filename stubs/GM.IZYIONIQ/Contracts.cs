// Stand-in for the device SDK: the contracts that PriviFen uses.
using System;
using System.Collections.Generic;
using System.Threading;
using GM.IZYIONIQ.Contracts.DeviceData;

namespace GM.IZYIONIQ.Contracts
{
    public interface IGMObject
    {
        Guid? Guid { get; set; }
        string Identification { get; set; }
        string Name { get; set; }
    }
}

namespace GM.IZYIONIQ.Contracts.Device
{
    public enum MeasurementDeviceTypes { Secutest, Other }

    public interface IHardwareDevice
    {
        string SerialNumber { get; }
        MeasurementDeviceTypes MeasurementDeviceType { get; }
    }

    public interface IConnectionsChangedEventArgs
    {
        IEnumerable<IHardwareDevice> HardwareDevices { get; }
    }

    public interface IDeviceDatabase
    {
        IDeviceData ReceiveDataStructure(CancellationToken cancellationToken);
        void SendDataStructure(IDeviceData deviceData, CancellationToken cancellationToken);
    }

    public interface IVirtualDevice
    {
        IDeviceDatabase Database { get; }
    }
}

namespace GM.IZYIONIQ.Contracts.DeviceData
{
    public enum MeasurementResult { NotRated, Passed, Failed }

    public interface IDeviceData
    {
        IList<ICustomer> Customers { get; set; }
    }

    public interface ICustomer : IGMObject
    {
        string City { get; set; }
        string Zip { get; set; }
        string Street { get; set; }
        IList<IGMObject> Items { get; }
    }

    public interface IDut : IGMObject
    {
        string Duttype { get; set; }
        string Serialno { get; set; }
        string Manufacturer { get; set; }
        string ProtectionClass { get; set; }
        string Department { get; set; }
    }

    public interface ITestEquipment { }

    public interface IMeasurementStepRated { }

    public interface IMeasurementStepParameter { }

    public interface IMeasurementParameterDef : IMeasurementStepParameter
    {
        string Value { get; }
    }

    public interface IMeasurementStepRatedSightcheckQuestion
    {
        string Question { get; }
        MeasurementResult Result { get; }
    }

    public interface IMeasurementTupleRated { }

    public interface IRangedValue
    {
        string Name { get; }
        string Value { get; }
        string Representation { get; }
        Prefix Prefix { get; }
    }
}
