/*
 * Tests how device and connection identifiers compare, clone, print and serialize. Each connection
 * type answers two questions: whether two idents name the same physical interface (EqualsIntf,
 * GetIntfHashCode) and whether they name the same connection on it (EqualsConn, Equals,
 * GetHashCode). A device ident pairs a serial number with one connection ident. The tests cover
 * its DataContract round trip, placeholder texts and deep clone, plus the four-hex-digit rule for
 * USB ids.
 */
using System.IO.Ports;
using System.Runtime.Serialization;
using System.Xml;
using Melvitia.CommunicationLibrary.DeviceIdentification;
using Melvitia.CommunicationLibraryCommon.DeviceIdentification;
using Melvitia.CommunicationLibraryCommon.Protocols;
using Melvitia.Types;

namespace Melvitia.Tests;

public class DeviceIdentificationTests
{
    /// <summary>
    /// Line settings are fixed, so only the port name and bus address vary between tests.
    /// </summary>
    private static ConnectionIdentSerialPort Serial(string port, byte address) => new()
    {
        NameSerialPort = port, Address = address, Baudrate = 38400, Databits = 8, StopBits = StopBits.One, Parity = Parity.None
    };

    private static ConnectionIdentUsbHid Hid(string vid, string pid, string sn) => new() { VendorId = vid, ProductId = pid, SerialNumber = sn };

    [Fact]
    public void ConnectionsCompareAtInterfaceAndConnectionLevel()
    {
        var com1a1 = Serial("COM1", 1);
        var com1a2 = Serial("COM1", 2);
        // Same port with a different bus address means one interface but two connections, and
        // Equals follows the connection level.
        Assert.True(com1a1.EqualsIntf(com1a2));
        Assert.False(com1a1.EqualsConn(com1a2));
        Assert.NotEqual(com1a1, com1a2);
        Assert.Equal(com1a1, Serial("COM1", 1));
        Assert.Equal(com1a1.GetHashCode(), Serial("COM1", 1).GetHashCode());
        Assert.Equal(com1a1.GetIntfHashCode(), com1a2.GetIntfHashCode());
        Assert.False(com1a1.EqualsIntf(Serial("COM2", 1)));

        var tcp = new ConnectionIdentTCPIP { Address = "10.0.0.5", Port = 10001 };
        // TCP equality and hash use address and port and ignore MACAddress.
        Assert.Equal(tcp, new ConnectionIdentTCPIP { Address = "10.0.0.5", Port = 10001, MACAddress = "00-11" });
        Assert.Equal(tcp.GetHashCode(), new ConnectionIdentTCPIP { Address = "10.0.0.5", Port = 10001 }.GetHashCode());
        Assert.NotEqual(tcp, new ConnectionIdentTCPIP { Address = "10.0.0.5", Port = 10002 });
        // Another physical layer at the same address and port is another interface.
        Assert.False(tcp.EqualsIntf(new ConnectionIdentUDP { Address = "10.0.0.5", Port = 10001 }));
        Assert.False(tcp.Equals(null));

        var hid = Hid("ab12", "00ff", "S1");
        // Ids are stored in upper case, so lowercase input still matches. The serial number is
        // part of the HID interface.
        Assert.True(hid.EqualsIntf(Hid("AB12", "00FF", "S1")));
        Assert.Equal(hid.GetHashCode(), Hid("AB12", "00FF", "S1").GetHashCode());
        Assert.False(hid.EqualsIntf(Hid("AB12", "00FF", "S2")));
        Assert.False(hid.EqualsIntf(Hid("AB13", "00FF", "S1")));
        Assert.True(new ConnectionIdentFtdid2xx { VendorId = "0403", ProductId = "6001" }
            .EqualsIntf(new ConnectionIdentFtdid2xx { VendorId = "0403", ProductId = "6001" }));
    }

    [Fact]
    public void ConnectionsCloneDeeplyAndPrintTheirTexts()
    {
        var serial = Serial("COM3", 7);
        var copy = (ConnectionIdentSerialPort)serial.Clone();
        Assert.Equal(serial, copy);
        // Clone copies the port name into a new string instance, so the copy shares no string with
        // the source.
        Assert.NotSame(serial.NameSerialPort, copy.NameSerialPort);
        Assert.Equal("COM3", serial.IntfToString());
        Assert.Equal("SerialPort: PortName=COM3, Address=7, Baudrate=38400, Databits=8, Parity=None, StopBits=One", serial.ConnToString());

        // A default UDP ident already has an address and port, and both show in its text.
        var udp = new ConnectionIdentUDP();
        var udpCopy = (ConnectionIdentUDP)udp.Clone();
        Assert.NotSame(udp.Address, udpCopy.Address);
        Assert.Equal("IP: Address: 192.168.1.1, Port: 30718", udpCopy.ConnToString());
        Assert.Equal("Ethernet: 192.168.1.1", udpCopy.IntfToString());

        Assert.Equal("USB: VID=AB12, PID=00FF, SN=S1", Hid("ab12", "00ff", "S1").ConnToString());
        Assert.Equal("USB", Hid("ab12", "00ff", "S1").IntfToString());
    }

    [Fact]
    public void DeviceIdentSurvivesDataContractRoundTrip()
    {
        var devices = new DeviceIdent[]
        {
            new RSLoggerIdent { SerialNumber = 123, ConnIdent = Serial("COM4", 9) },
            new MultiLoggerIdent { ConnIdent = new ConnectionIdentTCPIP { Address = "10.1.1.1", Port = 10001, UseTls = true } },
            new LoraSensorIdent { SerialNumber = 64610120, ConnIdent = Hid("0483", "5750", "X9") },
            new XPortIdent { ConnIdent = new ConnectionIdentUsbHID_DEPRECATED(@"\\?\hid#vid_04d8&pid_f2bf#6&1") },
        };
        // A serializer built for the base type writes and reads every derived ident here, and each
        // keeps its concrete type.
        var serializer = new DataContractSerializer(typeof(DeviceIdent));

        foreach (var device in devices)
        {
            var ms = new MemoryStream();
            serializer.WriteObject(ms, device);
            // Rewind before reading; otherwise ReadObject would start at the end of the stream.
            ms.Position = 0;
            var back = (DeviceIdent)serializer.ReadObject(ms)!;

            Assert.IsType(device.GetType(), back);
            Assert.Equal(device.ProtocolType, back.ProtocolType);
            Assert.Equal(device.SerialNumber, back.SerialNumber);
            // Interface equality is checked for every ident; full equality only where no field is
            // dropped.
            Assert.True(device.ConnIdent.EqualsIntf(back.ConnIdent));
            if (device.ConnIdent is ConnectionIdentSerialPort)
            {
                // Address is not a data member, so it comes back as 0.
                Assert.Equal(0, ((ConnectionIdentSerialPort)back.ConnIdent).Address);
                Assert.Equal(38400, ((ConnectionIdentSerialPort)back.ConnIdent).Baudrate);
            }
            else
            {
                Assert.Equal(device.ConnIdent, back.ConnIdent);
            }
        }
    }

    [Fact]
    public void DeviceIdentsShowPlaceholdersAndCloneDeeply()
    {
        var rs = new RSLoggerIdent();
        // Unset fields print as ---, and ConnIdent prints as --- while it is null.
        Assert.Equal("Device type=RS logger, Protocol=RSLoggerProtocol, SerialNumber=---, ConnIdent: ---", rs.ToString());
        Assert.Equal("---", rs.SerialNumberInfo);
        Assert.Equal("---", rs.ConnectionInfo);
        Assert.Equal("RS logger", rs.DeviceTypeInfo);
        rs.SerialNumber = 5;
        rs.ConnIdent = new ConnectionIdentTCPIP { Address = "10.2.2.2" };
        Assert.Equal("5", rs.SerialNumberInfo);
        // Only the address was set, so the default TCP port 10001 appears in the text.
        Assert.Equal("IP: Address: 10.2.2.2, Port: 10001", rs.ConnectionInfo);

        var unknown = new UnknownDeviceIdent { SerialNumber = 7, ProtocolType = ProtocolTypesEnum.RSLoggerProtocol };
        // The unknown ident prints --- for protocol and serial number even when both are set.
        Assert.Equal("Device type=Unknown device, Protocol=---, SerialNumber=---, ConnIdent: ---", unknown.ToString());

        // Clone copies the connection ident as well: a new object that equals the old one.
        var clone = (DeviceIdent)rs.Clone();
        Assert.NotSame(rs.ConnIdent, clone.ConnIdent);
        Assert.Equal(rs.ConnIdent, clone.ConnIdent);
    }

    [Fact]
    public void UsbIdsAreFourHexDigitsInUpperCase()
    {
        var usb = new ConnectionIdentUsbHid { VendorId = "ab12", ProductId = "0001" };
        Assert.Equal("AB12", usb.VendorId);
        Assert.Equal(0xAB12, usb.VendorIdInt);
        // Five digits, a non-hex character, or three digits are all refused.
        Assert.Throws<ArgumentException>(() => usb.VendorId = "12345");
        Assert.Throws<ArgumentException>(() => usb.VendorId = "12g4");
        Assert.Throws<ArgumentException>(() => usb.ProductId = "123");

        // The older HID ident reads the ids from vid_ and pid_ in a device path, and it refuses a
        // non-hex vid.
        var dep = new ConnectionIdentUsbHID_DEPRECATED(@"\\?\hid#vid_04d8&pid_f2bf#6&1");
        Assert.Equal("04D8", dep.VendorId);
        Assert.Equal("F2BF", dep.ProductId);
        Assert.Equal("USB: VID=04D8, PID=F2BF", dep.ConnToString());
        Assert.Throws<ArgumentException>(() => new ConnectionIdentUsbHID_DEPRECATED(@"x#vid_zz12&pid_0001#"));
    }
}
