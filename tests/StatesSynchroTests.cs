using System;
using System.IO;
using ATV31Drivev1ModbusDeviceServices;
using DD.SysDev.Architecture;
using DriveStandIn;
using ParametersManager.Architecture;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Cycles of the "StatesSynchro" service through an AtvModbusSlave built as the host builds it,
    /// against the drive stand-in
    /// </summary>
    public sealed class StatesSynchroTests : IDisposable
    {
        /// <summary>
        /// These are path prefixes. Appending a state name and |ATB#value or |ATB#command.state
        /// gives a full attribute path.
        /// </summary>
        private const string STATES = "MDL#Environment|CFG#States|CFG#DeviceStates|PRM#";
        private const string COMMAND = "MDL#Environment|CFG#ATVCommandState|PRM#";
        private const string CURRENT_STATUS = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#StateDetection|PRM#DeviceCurrentStatus|ATB#value";
        private const string CURRENT_FAULT = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#FaultDetection|PRM#CurrentFault|ATB#value";

        /// <summary>
        /// Field initializers run before the constructor body, so m_Drive.Port is already set when
        /// the connection id is built.
        /// </summary>
        private readonly ModbusDrive m_Drive = new ModbusDrive();
        private readonly ParametersManagerBrick m_ExtraData = Load("Environment.txt");
        private readonly ParametersManagerBrick m_DeviceParameters = Load("DeviceParameters.txt");
        private readonly AtvModbusSlave m_Slave;

        public StatesSynchroTests()
        {
            m_Slave = CreateSlave("127.0.0.1:" + m_Drive.Port + "/1");
        }

        public void Dispose()
        {
            m_Drive.Dispose();
        }

        /// <summary>
        /// Each call parses the file anew, so no test sees attribute changes made by another test.
        /// </summary>
        private static ParametersManagerBrick Load(string model)
        {
            return new ParametersManagerBrick(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Model", model));
        }

        /// <summary>
        /// Builds the slave the way Program does, with the parameter model registered with the
        /// kernel and the extra data on the device. Tests also call it with other connection ids to
        /// get a slave that cannot connect.
        /// </summary>
        private AtvModbusSlave CreateSlave(string connectionId)
        {
            Kernel kernel = new Kernel();
            kernel.ElementsProvider.Register("ATV31#SystemDeviceModule#SystemDeviceModule.CD.ParameterModel", m_DeviceParameters);
            return new AtvModbusSlave(kernel, new Device(m_ExtraData), m_DeviceParameters, connectionId);
        }

        private void SetRegisters(ushort eta, ushort eti, ushort lrs1, ushort hmis)
        {
            m_Drive.Registers[3201] = eta;
            m_Drive.Registers[3206] = eti;
            m_Drive.Registers[3250] = lrs1;
            m_Drive.Registers[3240] = hmis;
        }

        /// <summary>
        /// Runs one synchronization cycle and returns { success, commLost }.
        /// </summary>
        private object[] Cycle(AtvModbusSlave slave = null)
        {
            return (slave ?? m_Slave).ExecuteSynchronousDeviceService("StatesSynchro");
        }

        /// <summary>
        /// Throws NullReferenceException for a path the model lacks, because GetAttribute returns
        /// null.
        /// </summary>
        private object Value(string path)
        {
            return m_ExtraData.GetAttribute(path).AsObject();
        }

        [Fact]
        public void GoodCyclePublishesStatesFromRegisterBits()
        {
            // For ETA 0x0227, ETI 0x0010, LRS1 0x0004 and HMIS 0x0002, the assertions below expect
            // a ready, powered drive running forward that is neither forced local nor in fault.
            SetRegisters(0x0227, 0x0010, 0x0004, 0x0002);

            Assert.Equal(new object[] { true, false }, Cycle());
            Assert.Equal(true, Value(STATES + "PRODUCT_READY|ATB#value"));
            Assert.Equal(true, Value(STATES + "POWER_ON|ATB#value"));
            Assert.Equal(true, Value(STATES + "MotorRunning|ATB#value"));
            Assert.Equal(true, Value(STATES + "RunningForward|ATB#value"));
            Assert.Equal(true, Value(STATES + "MOTOR_RUNNING_ACCORDING_TO_DEVICE|ATB#value"));
            Assert.Equal(false, Value(STATES + "ForcedLocal|ATB#value"));
            Assert.Equal(false, Value(STATES + "InFault|ATB#value"));
            Assert.Equal("MotorRunning", Value(CURRENT_STATUS));
            Assert.Equal(true, Value(COMMAND + "State_RunCommandEnabled|ATB#command.state"));
        }

        [Fact]
        public void FailedReadOrConnectionFailsTheCycle()
        {
            SetRegisters(0x0227, 0, 0, 0x0002);
            ushort hmis;
            m_Drive.Registers.TryRemove(3240, out hmis);
            Assert.Equal(new object[] { false, true }, Cycle());

            int closedPort;
            // Disposing the drive right after start leaves nothing listening on its port, so the
            // connection attempt fails.
            using (ModbusDrive stopped = new ModbusDrive())
                closedPort = stopped.Port;
            // A failed connection gives false for both success and commLost, unlike a failed read.
            Assert.Equal(new object[] { false, false }, Cycle(CreateSlave("127.0.0.1:" + closedPort + "/1")));
            // A connection id without host, port and unit fails while Connect parses it, before
            // any socket opens, and gives the same result.
            Assert.Equal(new object[] { false, false }, Cycle(CreateSlave(string.Empty)));
        }

        [Fact]
        public void FaultShowsHistoryFaultAndResetsStopButton()
        {
            // ETA 0x0208 with the run command state set. The history fault parameter supplies the
            // fault code the cycle publishes.
            SetRegisters(0x0208, 0, 0, 0);
            m_ExtraData.GetAttribute("MDL#Environment|CFG#CommandStates|PRM#Command.RunState|ATB#command.state").ChangeFrom(this, true);
            m_DeviceParameters.GetAttribute("MDL#DeviceParameters|CFG#HistoryFaults|PRM#DP1_W|ATB#ValueHistory").ChangeFrom(this, "OHF");

            Assert.Equal(new object[] { true, false }, Cycle());
            Assert.Equal("InFault", Value(CURRENT_STATUS));
            Assert.Equal("OHF", Value(CURRENT_FAULT));
            Assert.Equal(true, Value("MDL#Environment|CFG#CommandStates|PRM#Command.StopState|ATB#command.state"));

            // Only ETA changes here, and the history parameter still reads OHF. The current fault
            // falls back to NOF, so the fault code is shown only while ETA reports a fault.
            m_Drive.Registers[3201] = 0x0200;
            Cycle();
            Assert.Equal("NOF", Value(CURRENT_FAULT));
        }

        [Fact]
        public void ForcedLocalStopsTheMotorAndDisconnects()
        {
            SetRegisters(0x0000, 0x0010, 0, 0x0002);
            // Set as if the host were connected before the cycle.
            m_ExtraData.GetAttribute(COMMAND + "State_IsConnected|ATB#command.state").ChangeFrom(this, true);

            Assert.Equal(new object[] { true, false }, Cycle());
            // The cycle itself wrote 0x010F, the value StopCommandService sends, to CMD at 8501
            // through the same slave connection.
            Assert.Equal((ushort)0x010F, m_Drive.Registers[8501]);
            Assert.Equal(true, Value(COMMAND + "Command_Stop|ATB#command.state"));
            Assert.Equal(true, Value(COMMAND + "Command_Disconnect|ATB#command.state"));
            Assert.Equal(true, Value("MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#ForceLocalStates|PRM#isForceLocalApplied|ATB#value"));
            Assert.Equal(true, Value(COMMAND + "State_LocalForcingActive|ATB#command.state"));
            Assert.Equal(false, Value(COMMAND + "State_RunCommandEnabled|ATB#command.state"));
        }

        [Fact]
        public void FreeWheelArmsLocalStopOneCycleAfterItStarts()
        {
            // HMIS 0x0003 with the host connected. After the first cycle LocalStopActive is still
            // false and after the second it is true, so it arms one cycle after the state is first
            // seen.
            SetRegisters(0x0200, 0, 0, 0x0003);
            m_ExtraData.GetAttribute(COMMAND + "State_IsConnected|ATB#command.state").ChangeFrom(this, true);

            Cycle();
            Assert.Equal(false, Value(COMMAND + "State_LocalStopActive|ATB#command.state"));
            Assert.Equal(new object[] { true, false }, Cycle());
            Assert.Equal(true, Value(COMMAND + "State_LocalStopActive|ATB#command.state"));
            Assert.Equal("FreeWheel", Value(CURRENT_STATUS));

            // a single cycle out of NST/FST ends the episode; the next one arms a cycle later again
            m_Drive.Registers[3240] = 0x0002;
            // A single cycle at 0x0002 clears it at once, without a delay.
            Cycle();
            Assert.Equal(false, Value(COMMAND + "State_LocalStopActive|ATB#command.state"));
            m_Drive.Registers[3240] = 0x0003;
            Cycle();
            // Returning to 0x0003 restarts the count: false after this cycle and true after the
            // next.
            Assert.Equal(false, Value(COMMAND + "State_LocalStopActive|ATB#command.state"));
            Cycle();
            Assert.Equal(true, Value(COMMAND + "State_LocalStopActive|ATB#command.state"));
        }
    }
}
