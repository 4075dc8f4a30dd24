// Stand-in for the instrument vendor's NI-488.2 driver (NationalInstruments.NI4882), served by no
// registry: Board, Address and AddressCollection with the members gpib_communication_class calls.
// The bus holds two instruments that answer its SCPI: an electronic load at primary address 1 and
// a power supply at primary address 5. What they are set to is kept for the process, and the
// current they drive through the module (charge positive, discharge negative, in A) and the power
// supply's voltage (the cells' calibration point, in V) are written to the file that the
// environment variable GPIB_STATE_FILE names, as current=<A> and voltage=<V> lines, for the module
// stand-ins.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace NationalInstruments.NI4882
{
    public class Address
    {
        public Address(byte primary_address)
        {
            PrimaryAddress = primary_address;
        }

        public byte PrimaryAddress { get; private set; }
    }

    public class AddressCollection
    {
        readonly List<Address> addresses = new List<Address>();

        internal void Add(Address address)
        {
            addresses.Add(address);
        }

        public int Count
        {
            get { return addresses.Count; }
        }

        public Address this[int index]
        {
            get { return addresses[index]; }
        }
    }

    public class Board : IDisposable
    {
        public const byte LOAD_ADDRESS = 1;
        public const byte POWER_SUPPLY_ADDRESS = 5;

        /// <summary>One instrument's settings: SCPI header to the value last set.</summary>
        static readonly Dictionary<byte, Dictionary<string, string>> settings = new Dictionary<byte, Dictionary<string, string>>();
        static readonly Dictionary<byte, string> replies = new Dictionary<byte, string>();
        static readonly object bus = new object();

        public Board()
        {
            lock (bus)
            {
                if (settings.Count == 0)
                {
                    settings[LOAD_ADDRESS] = new Dictionary<string, string> { { "MODE", "0" }, { "LOAD", "0" }, { "CURR:STAT:L1", "0" }, { "CURR:STAT:L2", "0" } };
                    settings[POWER_SUPPLY_ADDRESS] = new Dictionary<string, string> { { "SOUR:VOLT", "0" }, { "SOUR:CURR", "0" } };
                }
            }
        }

        public void SendInterfaceClear()
        {
            lock (bus)
                replies.Clear();
        }

        public AddressCollection FindListeners()
        {
            AddressCollection listeners = new AddressCollection();
            listeners.Add(new Address(LOAD_ADDRESS));
            listeners.Add(new Address(POWER_SUPPLY_ADDRESS));
            return listeners;
        }

        public void Write(Address address, string command)
        {
            lock (bus)
            {
                Dictionary<string, string> device = settings[address.PrimaryAddress];
                string[] words = command.Trim().Split(new[] { ' ' }, 2);
                string header = words[0].ToUpperInvariant();
                if (header.EndsWith("?"))
                {
                    replies[address.PrimaryAddress] = query(address.PrimaryAddress, device, header.TrimEnd('?')) + "\n";
                    return;
                }
                if (header == "*RST")
                {
                    foreach (string key in new List<string>(device.Keys))
                        device[key] = "0";
                }
                else if (header == "MODE")
                {
                    device["MODE"] = words[1].Trim().ToUpperInvariant() == "CCH" ? "1" : "0";
                }
                else if (header == "LOAD")
                {
                    device["LOAD"] = words[1].Trim().ToUpperInvariant() == "ON" ? "1" : "0";
                }
                else if (words.Length == 2)
                {
                    device[header] = words[1].Trim();
                }
                publish_current();
            }
        }

        static string query(byte address, Dictionary<string, string> device, string header)
        {
            switch (header)
            {
                case "*IDN":
                    return address == LOAD_ADDRESS ? "CHROMA,63203,STANDIN,1.0" : "POWER SUPPLY,STANDIN,1.0";
                case "SYST:ERR":
                    return "0,\"No error\"";
                case "MEAS:CURR":
                    return device["SOUR:CURR"];
                default:
                    string value;
                    return device.TryGetValue(header, out value) ? value : "";
            }
        }

        /// <summary>Writes the module's current (the supply's charge less the load's discharge when it is on) and the supply's voltage.</summary>
        static void publish_current()
        {
            string file = Environment.GetEnvironmentVariable("GPIB_STATE_FILE");
            if (string.IsNullOrEmpty(file))
                return;
            Dictionary<string, string> load = settings[LOAD_ADDRESS];
            decimal discharge = load["LOAD"] == "1" ? decimal.Parse(load["CURR:STAT:L1"], CultureInfo.InvariantCulture) : 0;
            decimal charge = decimal.Parse(settings[POWER_SUPPLY_ADDRESS]["SOUR:CURR"], CultureInfo.InvariantCulture);
            File.WriteAllText(file, "current=" + (charge - discharge).ToString(CultureInfo.InvariantCulture) + "\nvoltage=" +
                settings[POWER_SUPPLY_ADDRESS]["SOUR:VOLT"] + "\n");
        }

        public string ReadString(Address address)
        {
            lock (bus)
            {
                string reply;
                if (!replies.TryGetValue(address.PrimaryAddress, out reply))
                    throw new InvalidOperationException("Nothing to read from address " + address.PrimaryAddress);
                replies.Remove(address.PrimaryAddress);
                return reply;
            }
        }

        public void Dispose()
        {
        }
    }
}
