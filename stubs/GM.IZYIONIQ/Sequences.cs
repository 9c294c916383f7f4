// Stand-in for the device SDK: the test sequences that the instrument records for a device.
using System;
using System.Collections.Generic;
using GM.IZYIONIQ.Contracts.DeviceData;
using GM.IZYIONIQ.DeviceData;

namespace GM.IZYIONIQ.DeviceData.Sequences
{
    public class ComplexMeasurementDefTransferObject : GMObjectTransferObject
    {
        public string Tester { get; set; }
        public DateTime Testtime { get; set; }
    }

    public class ComplexMeasurementRatedTransferObject : ComplexMeasurementDefTransferObject
    {
        public IList<IMeasurementStepRated> MeasurementStepsRated { get; set; } = new List<IMeasurementStepRated>();
    }

    public class MeasurementParameterDefTransferObject : IMeasurementParameterDef
    {
        public string Value { get; set; }
    }

    public class MeasurementStepDefTransferObject
    {
        public string Name { get; set; }
        public IList<IMeasurementStepParameter> MeasurementStepParameter { get; set; } = new List<IMeasurementStepParameter>();
    }

    public class MeasurementStepRatedTransferObject : MeasurementStepDefTransferObject, IMeasurementStepRated
    {
        public MeasurementResult Result { get; set; }
    }

    public class MeasurementStepRatedMeasurementTransferObject : MeasurementStepRatedTransferObject
    {
        public IList<IMeasurementTupleRated> Items { get; set; } = new List<IMeasurementTupleRated>();
    }

    public class MeasurementStepRatedControlTransferObject : MeasurementStepRatedTransferObject { }

    public class MeasurementStepRatedSightcheckQuestionTransferObject : IMeasurementStepRatedSightcheckQuestion
    {
        public string Question { get; set; }
        public MeasurementResult Result { get; set; }
    }

    public class MeasurementStepRatedSightcheckTransferObject : MeasurementStepRatedTransferObject
    {
        public IList<IMeasurementStepRatedSightcheckQuestion> MeasurementStepRatedSightcheckQuestion { get; set; } = new List<IMeasurementStepRatedSightcheckQuestion>();
    }

    public class MeasurementTupleRatedTransferObject : IMeasurementTupleRated
    {
        public IList<IRangedValue> Items { get; set; } = new List<IRangedValue>();
    }

    public class MeasurementTupleRatedAutoTransferObject : MeasurementTupleRatedTransferObject { }

    public class MeasurementTupleRatedUserTransferObject : MeasurementTupleRatedTransferObject { }
}
