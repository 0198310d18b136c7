/*
 * Carries a decoded sensor message as plain settable properties with no logic of its own: a header
 * of identity, configuration, timing and network values, and a list of channels built on one
 * shared abstract base. WebSensor2UpsertOnlinePars is a separate three-value holder that no other
 * type here refers to.
 */
using System;
using System.Collections.Generic;

namespace DataProcCommon.Model.Message
{
    public class WebSensor2Message
    {
        public int JsonType { get; set; }
        public int JsonVersion { get; set; }
        public UInt32 OrderId { get; set; }
        public int MsgType { get; set; }
        public int MsgCache { get; set; }
        public string Sn { get; set; }
        public string Desc { get; set; }
        public int Kind { get; set; }
        public int AStateReg { get; set; }
        public int AStateMask { get; set; }
        public int NConf { get; set; }
        public string ConfID { get; set; }
        public int Interval { get; set; }
        /// <summary>
        /// DateTime holds no UTC offset, so each timestamp keeps its time zone in the int that
        /// follows it.
        /// </summary>
        public DateTime TimeDeviceSent { get; set; }
        public int TimeDeviceSentTimeZone { get; set; }
        public DateTime TimeDeviceSample { get; set; }
        public int TimeDeviceSampleTimeZone { get; set; }
        public bool TimeDeviceIsValid { get; set; }
        public string LocalIPv4 { get; set; }
        /// <summary>
        /// Typed as the abstract base, so each item must be an instance of a concrete subclass such
        /// as the analog and binary channels below; nothing here creates the list, so it stays null
        /// until assigned.
        /// </summary>
        public List<WebSensor2Channel> Channels { get; set; }
    }

    public class WebSensor2UpsertOnlinePars
    {
        public string CurCConfIdent { get; set; }
        /// <summary>
        /// Nullable, unlike the other members, so it can also hold no value at all.
        /// </summary>
        public byte? InsCState { get; set; }
        public int InsCAttempt1 { get; set; }
    }

    public abstract class WebSensor2Channel
    {
        public int Nr { get; set; }
        public string Quant { get; set; }
        public int TypeChStat { get; set; }
        public int TypeChDyn { get; set; }
        public bool Alarm1 { get; set; }
        public bool Alarm2 { get; set; }
        public bool Alarm1On { get; set; }
        public bool Alarm2On { get; set; }
    }

    /// <summary>
    /// Adds a numeric reading with its unit and decimal count, a correctness flag with an error
    /// byte, and per-alarm direction flags.
    /// </summary>
    public class WebSensor2AnalogChannel : WebSensor2Channel
    {
        public string Unit { get; set; }
        public int Dec { get; set; }
        public double Value { get; set; }
        public bool IsValueCorrect { get; set; }
        public byte ValueError { get; set; }
        public bool Alarm1IsHigherThenLimit { get; set; }
        public bool Alarm2IsHigherThenLimit { get; set; }
    }

    /// <summary>
    /// Adds an on/off state with two description strings and, per alarm, whether it fires on the
    /// high state.
    /// </summary>
    public class WebSensor2BinaryChannel : WebSensor2Channel
    {
        public string BinDescs0 { get; set; }
        public string BinDescs1 { get; set; }

        public bool State { get; set; }
        public bool Alarm1ActiveOnStateInHigh { get; set; }
        public bool Alarm2ActiveOnStateInHigh { get; set; }
    }
}
