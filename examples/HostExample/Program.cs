// Plays the host's part: builds the host objects from the shipped model, starts the drive stand-in,
// executes "StatesSynchro" through the drive's device brick once a cycle and prints what came back.
// Arguments are NAME=VALUE pairs: ETA, ETI, LRS1, HMIS (registers the drive holds), cycles, or an
// attribute path of the model.
using System;
using System.Collections.Generic;
using System.IO;
using ATV31Drivev1ModbusDeviceServices;
using DD.SysDev.Architecture;
using DriveStandIn;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;

namespace HostExample
{
    internal static class Program
    {
        private static readonly Dictionary<string, ushort> REGISTER_ADDRESSES = new Dictionary<string, ushort>
        {
            { "ETA", 3201 }, { "ETI", 3206 }, { "LRS1", 3250 }, { "HMIS", 3240 },
        };
        /// <summary>
        /// This is the command word StopCommandService writes. No argument can set it, so it is
        /// present at the end only if a cycle wrote to it.
        /// </summary>
        private const ushort COMMAND_ADDRESS = 8501;

        private static int Main(string[] args)
        {
            string model = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Model");
            // Environment.txt becomes the device's extra data and DeviceParameters.txt the brick's
            // own parameters. Both files are read at start from the Model folder beside the
            // executable.
            ParametersManagerBrick extraData = new ParametersManagerBrick(Path.Combine(model, "Environment.txt"));
            ParametersManagerBrick deviceParameters = new ParametersManagerBrick(Path.Combine(model, "DeviceParameters.txt"));
            Kernel kernel = new Kernel();
            kernel.ElementsProvider.Register("ATV31#SystemDeviceModule#SystemDeviceModule.CD.ParameterModel", deviceParameters);
            int cycles = 1;

            using (ModbusDrive drive = new ModbusDrive())
            {
                foreach (string argument in args)
                {
                    int separator = argument.IndexOf('=');
                    // An argument without '=' has separator -1, so it gets an empty name and its
                    // whole text as the value. That name matches no register, and the argument
                    // ends in the error below unless a model has such a path.
                    string name = separator < 0 ? string.Empty : argument.Substring(0, separator);
                    string value = argument.Substring(separator + 1);
                    ushort address;
                    // The extra data is looked up first, so it wins when both models hold the
                    // path.
                    IAttribute attribute = extraData.GetAttribute(name) ?? deviceParameters.GetAttribute(name);
                    // Hex values take a 0x prefix: ETA=0x0227 stores 551 at 3201. A value that is
                    // not a number or does not fit a ushort throws before any cycle runs.
                    if (REGISTER_ADDRESSES.TryGetValue(name, out address))
                        drive.Registers[address] = value.StartsWith("0x") ? Convert.ToUInt16(value.Substring(2), 16) : ushort.Parse(value);
                    else if (name == "cycles")
                        cycles = int.Parse(value);
                    else if (attribute != null)
                        attribute.ChangeFromString(null, value);
                    else
                    {
                        Console.Error.WriteLine("Not a register, cycles or an attribute path of the model: " + argument);
                        // An unknown argument stops the program with exit code 2 before the slave
                        // is built or any cycle runs.
                        return 2;
                    }
                }

                AtvModbusSlave slave = new AtvModbusSlave(kernel, new Device(extraData), deviceParameters, "127.0.0.1:" + drive.Port + "/1");
                for (int cycle = 1; cycle <= cycles; cycle++)
                {
                    // result[0] is success and result[1] is commLost. As the tests show, a failed
                    // read gives false and true, and a failed connection gives false and false.
                    object[] result = slave.ExecuteSynchronousDeviceService("StatesSynchro");
                    Console.WriteLine("cycle {0}: success={1} commLost={2}", cycle, result[0], result[1]);
                }

                // This prints every attribute of both models after the last cycle, with the values
                // the cycles published.
                foreach (ParametersManagerBrick parametersManager in new[] { extraData, deviceParameters })
                    foreach (KeyValuePair<string, IAttribute> attribute in parametersManager.Attributes)
                        Console.WriteLine("{0}={1}", attribute.Key, attribute.Value.AsDisplayedValue());
                ushort command;
                Console.WriteLine(drive.Registers.TryGetValue(COMMAND_ADDRESS, out command) ? string.Format("CMD=0x{0:X4}", command) : "CMD: the drive holds none");
            }
            return 0;
        }
    }
}
