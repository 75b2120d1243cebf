using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using ATV31Drivev1ModbusDeviceServices;
using ParametersManager.Valorizations.Attributes;

namespace ATV31Drivev1Services
{
    /// <summary>
    /// Base class for synchronization between device states and <see cref="ARTDSBrick"/> state
    /// </summary>
    public abstract class StatesSynchro : SynchronousService
    {
        #region Constantes declaration
        /// <summary>
        /// Service id handed to the base SynchronousService; callers address this service by this
        /// name, so changing it breaks lookups.
        /// </summary>
        private const string DEVICE_SERVICE_ID = "StatesSynchro";
        /// <summary>
        /// Each state key is inserted between this prefix and ATTRIBUTE_PATH_ENDING, so the key
        /// must match a PRM name in the DeviceStates configuration or the attribute lookup returns
        /// null and the update is skipped.
        /// </summary>
        private const string ATTRIBUTE_PATH_DEVICE_BEGINNING = "MDL#Environment|CFG#States|CFG#DeviceStates|PRM#";
        private const string ATTRIBUTE_PATH_ENDING = "|ATB#value";

        private bool isMotorRunning;

        #region Device's specifics states
        //Device state codes
        private const string STATE_ALARM_EXCESSIVE_BRAKING = "ALARM_EXCESSIVE_BRAKING";
        private const string STATE_VARIATOR_DECELERATING = "VARIATOR_DECELERATING";
        private const string STATE_ALARM_POWER_LIMITATED = "ALARM_POWER_LIMITATED";
        private const string STATE_PRODUCT_READY = "PRODUCT_READY";
        private const string STATE_POWER_ON = "POWER_ON";
        private const string STATE_SWITCH_ON_DISABLED = "SWITCH_ON_DISABLED";
        private const string STATE_MOTOR_RUNNING_ACCORDING_TO_DEVICE = "MOTOR_RUNNING_ACCORDING_TO_DEVICE";
        private const string STATE_MEMORIZATION_IN_PROGRESS = "MemoInProgress";
        private const string STATE_MOTOR_RUNNING = "MotorRunning";
        private const string STATE_CURRENT_INJECTION = "CurrentInjection";
        private const string STATE_RUNNING_FORWARD = "RunningForward";
        private const string STATE_FAULT = "InFault";
        private const string STATE_FAULT_RESET_ALLOWED = "FaultResetAllowed";
        private const string STATE_DEVICE_CONTROL_BY_PS3 = "DeviceControledByPS3";
        private const string STATE_LOCAL_FORCED = "ForcedLocal";
        /// <summary>
        /// This key is also read back through a hard-coded path in UpdateDeviceStates; renaming it
        /// here requires changing that path too.
        /// </summary>
        private const string STATE_FAST_STOP_IN_PROGRESS = "NotReadyForGatingRequest_FastStop";
        #endregion //Device's specifics states

        private bool inFault = false;
        private bool isRunning = false;
        private bool isForceLocal=false;

        #endregion //Constantes declaration
        #region attribute declaration
        /// <summary>
        /// stop state attribute
        /// </summary>
        ParametersManager.Valorizations.Attributes.IAttribute stopStateAttribute;
        /// <summary>
        /// run state attribute
        /// </summary>
        ParametersManager.Valorizations.Attributes.IAttribute runStateAttribute;
        #endregion
        #region Class's members declaration
        #region Properties
        private Dictionary<string, State> m_StatesDevice = null;

        /// <summary>
        /// ETA register value 
        /// </summary>
        private ushort m_ValueETA = 0;
        /// <summary>
        /// ETI register value 
        /// </summary>
        private ushort m_ValueETI = 0;
        /// <summary>
        /// LRS1 register value 
        /// </summary>
        private ushort m_ValueLRS1 = 0;
       
        /// <summary>
        /// State register value : may be used in the future
        /// </summary>
        private ushort m_ValueHMIS = 0;
        #endregion Properties

        #region Service's members declaration
        /// <summary>
        /// Associated system device (In K1000-CM 45.00.01.00 context, it is an instance of a AtvModbusSlave)
        /// Inherits from an instance of IDeviceBrick
        /// </summary>
        protected readonly IDeviceBrick m_SystemDeviceBrick;
        #endregion Service's members declaration

        /// <summary>
        /// Parameter Manager for the systemDeviceModbus
        /// </summary>
        private ParametersManager.Architecture.ParametersManagerBrick BrickDevicePm;

        #region Constants

        /// <summary>
        /// ATVReg Drive v1 DriveServices MODULE PROVIDER
        /// </summary>
        private const string DEVICE_MODULE_PROVIDER = "ATV31#SystemDeviceModule#SystemDeviceModule.CD.ParameterModel";

        #endregion
        #region Abstract abstract methods

        /// <summary>
        /// Connects to the device with the connection id registered on the brick
        /// </summary>
        /// <returns>true if succeded ; false otherwise</returns>
        protected abstract bool Connect ();

        /// <summary>
        /// Send the request to read ETA, ETI, or LRS1 register 
        /// </summary>
        /// <returns>value of the corresponding register</returns>
        protected abstract bool GetRegisterValue(State.eRegisterType register, ref ushort value);

        #endregion

        #endregion //Class's members declaration

        #region Class's members definintion
        /// <summary>
        /// Adress of the device
        /// </summary>
        protected string m_ConnectionId = string.Empty; //Will be used to send hte request 

        /// <summary>
        /// Initializes a new instance of the <see cref="StatesSynchro"/> class
        /// </summary>
        /// <param name="serviceOwner">The service owner</param>
        public StatesSynchro(IDeviceBrick serviceOwner)
            : base(DEVICE_SERVICE_ID, (IServiceOwner)serviceOwner)
        {
            m_SystemDeviceBrick = serviceOwner;

            //Initialize Device's states
            m_StatesDevice = new Dictionary<string, State>();
            // Looked up once at construction; the element must already be registered with the
            // kernel under DEVICE_MODULE_PROVIDER when the service is created.
            BrickDevicePm = serviceOwner.Kernel.ElementsProvider.GetElement<ParametersManager.Architecture.ParametersManagerBrick>(
              DEVICE_MODULE_PROVIDER);


            // Fills the state table; a second call would throw on duplicate keys, which Initialize
            // swallows and reports as false.
            Initialize();
        }

        /// <summary>
        /// Executes the specific actions
        /// </summary>
        /// <param name="arguments">The arguments</param>
        /// <returns>the list of device's values</returns>
        protected override object[] DoExecute(params object[] arguments)
        {
            // Slot 0 is overall success and slot 1 is whether communication was lost; callers rely
            // on this order.
            object[] result = new object[2];
            bool commLost = false;

            bool success = Connect();
            // Short-circuit: when Connect fails, no registers are read and commLost stays false,
            // so a failed connection is not reported as communication loss.
            success = success && SynchronizeStates(ref commLost);

            result[0] = success;
            result[1] = commLost;

            return result;
        }



        /// <summary>
        /// Initializes list of attributes register type and mask
        /// </summary>
        /// <returns>true if no problem</returns>
        private bool Initialize()
        {
            bool success = false;
            try
            {
                //Add base states description
                m_StatesDevice.Add(STATE_PRODUCT_READY, new State(STATE_PRODUCT_READY, State.eRegisterType.cRegisterETA, 0x0002, 0x0002));
                m_StatesDevice.Add(STATE_FAULT, new State(STATE_FAULT, State.eRegisterType.cRegisterETA, 0x0008, 0x0008));
                // Mask and value are both 0x0027, so all three bits 0x0001, 0x0002 and 0x0004 plus
                // 0x0020 must be set for ON.
                m_StatesDevice.Add(STATE_POWER_ON, new State(STATE_POWER_ON, State.eRegisterType.cRegisterETA, 0x0027, 0x0027));
                m_StatesDevice.Add(STATE_SWITCH_ON_DISABLED, new State(STATE_SWITCH_ON_DISABLED, State.eRegisterType.cRegisterETA, 0x0040, 0x0040));
                // Value 0 with mask 0x200 means this state is ON when bit 9 is clear, for example
                // ETA 0x0008 gives ON and ETA 0x0208 gives OFF.
                m_StatesDevice.Add(STATE_LOCAL_FORCED, new State(STATE_LOCAL_FORCED, State.eRegisterType.cRegisterETA, 0x200, 0x000));
                // ON when bit 15 of ETA is clear.
                m_StatesDevice.Add(STATE_RUNNING_FORWARD, new State(STATE_RUNNING_FORWARD, State.eRegisterType.cRegisterETA, 0x8000, 0x0));
                m_StatesDevice.Add(STATE_MEMORIZATION_IN_PROGRESS, new State(STATE_MEMORIZATION_IN_PROGRESS, State.eRegisterType.cRegisterETI, 0x0001, 0x0001));
                m_StatesDevice.Add(STATE_FAULT_RESET_ALLOWED, new State(STATE_FAULT_RESET_ALLOWED, State.eRegisterType.cRegisterETI, 0x0004, 0x0004));
                m_StatesDevice.Add(STATE_MOTOR_RUNNING, new State(STATE_MOTOR_RUNNING, State.eRegisterType.cRegisterETI, 0x0010, 0x0010));
                m_StatesDevice.Add(STATE_CURRENT_INJECTION, new State(STATE_CURRENT_INJECTION, State.eRegisterType.cRegisterETI, 0x0020, 0x0020));
                m_StatesDevice.Add(STATE_ALARM_EXCESSIVE_BRAKING, new State(STATE_ALARM_EXCESSIVE_BRAKING, State.eRegisterType.cRegisterETI, 0x0100, 0x0100));
                m_StatesDevice.Add(STATE_VARIATOR_DECELERATING, new State(STATE_VARIATOR_DECELERATING, State.eRegisterType.cRegisterETI, 0x0400, 0x0400));
                m_StatesDevice.Add(STATE_ALARM_POWER_LIMITATED, new State(STATE_ALARM_POWER_LIMITATED, State.eRegisterType.cRegisterETI, 0x0800, 0x0800));
                m_StatesDevice.Add(STATE_FAST_STOP_IN_PROGRESS, new State(STATE_FAST_STOP_IN_PROGRESS, State.eRegisterType.cRegisterETI, 0x1000, 0x1000));
                m_StatesDevice.Add(STATE_DEVICE_CONTROL_BY_PS3, new State(STATE_DEVICE_CONTROL_BY_PS3, State.eRegisterType.cRegisterETI, 0x4000, 0x4000));
                // The only state read from LRS1; its register type selects m_ValueLRS1 in
                // UpdateDeviceStates.
                m_StatesDevice.Add(STATE_MOTOR_RUNNING_ACCORDING_TO_DEVICE, new State(STATE_MOTOR_RUNNING_ACCORDING_TO_DEVICE, State.eRegisterType.cRegisterLRS1, 0x0004, 0x0004));

                success = true;
            }
            catch (Exception)
            {

                success = false;
            }
            return success;
        }

        /// <summary>
        /// Performs synchronization of all device's states with corresponding brick's states
        /// </summary>
        /// <param name="commLost">communication lost or not</param>
        /// <returns>true if synchronization succeded</returns>
        protected bool SynchronizeStates(ref bool commLost)
        {
            bool returnValue = true;
            try
            {
                // Without a connection id no request can be built, so synchronization fails
                // without touching the registers or commLost.
                if (m_SystemDeviceBrick != null && m_ConnectionId != string.Empty)
                {
                    //Get state registers
                    commLost = !GetStateRegisters();

                    //Update brick attributes
                    returnValue = !commLost && UpdateDeviceStates();
                }
                else
                {
                    returnValue = false;
                }

            }
            catch (Exception)
            {
                returnValue = false;
            }

            return returnValue;
        }




        /// <summary>
        /// Gets the state register values, ie ETA et ETI values
        /// </summary>
        /// <returns>true if succeded</returns>
        private bool GetStateRegisters()
        {
            // Reads stop at the first failure; later registers keep their values from the previous
            // cycle, and any failure counts as communication loss.
            return
                (
                true &&
                    GetRegisterValue(State.eRegisterType.cRegisterETA, ref m_ValueETA) &&
                    GetRegisterValue(State.eRegisterType.cRegisterETI, ref m_ValueETI) &&
                    GetRegisterValue(State.eRegisterType.cRegisterLRS1, ref m_ValueLRS1) &&
                    GetRegisterValue(State.eRegisterType.HMIS, ref m_ValueHMIS));
        }

        private bool isShown;
        /// <summary>
        /// Counter used with isShown so the forced stop is applied only after a full cycle has
        /// passed in NST/FST; it is reset to 0 inside the loop and incremented after it.
        /// </summary>
        int isFirstCycle;
        bool isDriveInNSTorFST;
        /// <summary>
        /// Updates device's attributes with status according to values of ETA and ETI registers
        /// </summary>
        /// <returns>true if succeded</returns>
        private bool UpdateDeviceStates()
        {
            //Iterate device's attributes and update values
            foreach (KeyValuePair<string, State> state in m_StatesDevice)
            {
                #region The drive in NST or FST state
                /* Check the Drive is in no Standard Mode by evaluating the STA register, 
                 * if the Drive is in NST or FST then the Stop Button is again get armed 
                 * overriding the user control, using a flag in order not to override 
                 * continually a user action. 
                * The Drive State is changed to no enable 
                * to not allow the user run a Drive in NST or FST
                */
                IAttribute driveSTAttribute = m_SystemDeviceBrick.ParentDevice.ExtraDataParametersManager.GetAttribute("MDL#Environment|CFG#States|CFG#DeviceStates|PRM#NotReadyForGatingRequest_FastStop|ATB#value");

                // registerValue starts as ETA for every state and is replaced below for ETI, LRS1 and
                // HMIS states, so ETA states need no branch.
                uint registerValue = m_ValueETA;
                // BitConverter on a uint gives four little-endian bytes, so BitArray index n is
                // bit n of the register, for example index 3 is mask 0x0008.
                BitArray ETAbits = new BitArray(BitConverter.GetBytes(registerValue));

                // Only while connected and not in fault (ETA bit 3 clear) can the local stop be
                // armed; otherwise it is cleared below.
                if (m_SystemDeviceBrick.ParentDevice.ExtraDataParametersManager.GetAttribute("MDL#Environment|CFG#ATVCommandState|PRM#State_IsConnected|ATB#command.state").AsBoolean() == true && ETAbits.Get(3) == false)
                {
                    if (ETAbits.Get(14) == true || m_ValueHMIS == 0x0003 || m_ValueHMIS == 0x0008 || driveSTAttribute.AsBoolean() == true) //bit 14; the Drive State =NST) or Bits False = FST
                    {
                        isDriveInNSTorFST = true;
                        // The stop state is forced once per NST/FST episode: isShown blocks
                        // repeats until the drive leaves that state, so the user's later stop or
                        // run choice is not overwritten every cycle.
                        if (this.isShown == false && isFirstCycle == 1)
                        {
                            m_SystemDeviceBrick.ParentDevice.ExtraDataParametersManager.GetAttribute("MDL#Environment|CFG#ATVCommandState|PRM#State_LocalStopActive|ATB#command.state").ChangeFrom(this, true);
                            this.isShown = true;
                        }

                        // Cleared every iteration while in NST/FST; only the increment after the
                        // loop can make it 1 for the next cycle.
                        isFirstCycle = 0;

                    }
                    else
                    {
                        isDriveInNSTorFST = false;
                        m_SystemDeviceBrick.ParentDevice.ExtraDataParametersManager.GetAttribute("MDL#Environment|CFG#ATVCommandState|PRM#State_LocalStopActive|ATB#command.state").ChangeFrom(this, false);
                        this.isShown = false;
                    }

                }
                else
                {
                    m_SystemDeviceBrick.ParentDevice.ExtraDataParametersManager.GetAttribute("MDL#Environment|CFG#ATVCommandState|PRM#State_LocalStopActive|ATB#command.state").ChangeFrom(this, false);
                    this.isShown = false;
                }


                //display state disable in case of FreeWheel
                if (ETAbits.Get(9) == false) 
                {
                    IAttribute attrStateEnable = m_SystemDeviceBrick.ParentDevice.ExtraDataParametersManager.GetAttribute("MDL#Environment|CFG#ATVCommandState|PRM#State_RunCommandEnabled|ATB#command.state");
                    if (attrStateEnable.AsBoolean())
                        attrStateEnable.ChangeFrom(this, false);
                }
                #endregion



                if (state.Value.m_RegisterType == State.eRegisterType.cRegisterETI)
                {
                    registerValue = m_ValueETI;
                }
                else if (state.Value.m_RegisterType == State.eRegisterType.cRegisterLRS1)
                {
                    registerValue = m_ValueLRS1;
                }
                if (state.Value.m_RegisterType == State.eRegisterType.HMIS)
                {
                    registerValue = m_ValueHMIS;
                }
                // Reset to OFF first so a state that no longer matches is published as false.
                state.Value.m_Status = State.eStatus.cStatusOff;

                //Store state's value according to attribute's masked value
                if ((state.Value.m_Mask & registerValue) == state.Value.m_Value)
                    state.Value.m_Status = State.eStatus.cStatusOn;


                UpdateAttribute(state.Key, state.Value.m_Status);
            }

            /*
             * Check the Drive is in no Standard Mode, the flag is used
            * in order to avoid performing this call every time.
            */
            if (isDriveInNSTorFST && !isShown)
            {
                /*
                 * Set the isFirstCycle variable to 1.Because of the
                 * Enum orders, we are sure that we do not pass in 
                 * here before all other states were not updated. 
                 */
                isFirstCycle++;
            }

            return true;
        }

        /// <summary>
        /// Update state brick attributes
        /// </summary>
        /// <param name="attributeName">the attribute name</param>
        /// <param name="attributeStatus">status of attribute</param>
        private void UpdateAttribute(string attributeName, State.eStatus attributeStatus)
        {
            string attributePath = ATTRIBUTE_PATH_DEVICE_BEGINNING + attributeName + ATTRIBUTE_PATH_ENDING;
            //get state attribute
            IAttribute lastState = m_SystemDeviceBrick.ParentDevice.ExtraDataParametersManager.GetAttribute("MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#StateDetection|PRM#DeviceCurrentStatus|ATB#value");
            string commandRunState = "MDL#Environment|CFG#ATVCommandState|PRM#State_RunCommandEnabled|ATB#command.state";
            IAttribute runState = m_SystemDeviceBrick.ParentDevice.ExtraDataParametersManager.GetAttribute(commandRunState);
            string FaultpathLFT = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#FaultDetection|PRM#CurrentFault|ATB#value";
            IAttribute LastFault = m_SystemDeviceBrick.ParentDevice.ExtraDataParametersManager.GetAttribute(FaultpathLFT);

            IAttribute stateAttribute = m_SystemDeviceBrick.ParentDevice.ExtraDataParametersManager.GetAttribute(attributePath);
            // Update the corresponding attribute
            if (stateAttribute != null)
            {
                //Get the status to set of the attribute 
                bool status = (attributeStatus == State.eStatus.cStatusOn);
                stateAttribute.ChangeFromString(this, status.ToString());
            }

            // States are processed in dictionary order, and later states overwrite
            // DeviceCurrentStatus, so the shown status depends on that order.
            if (attributeName == STATE_FAULT)
            {
                if (attributeStatus == State.eStatus.cStatusOn)
                {
                    lastState.ChangeFrom(this, attributeName);
                    // Additional code : 03 : necessary to reset the STOP Button after a Fault, in case of  Manual STOP.
                    ResetStopButton();

                    // The current fault text is taken from the newest entry of the fault history.
                    IAttribute faultCode = m_SystemDeviceBrick.ParametersManager.GetAttribute("MDL#DeviceParameters|CFG#HistoryFaults|PRM#DP1_W|ATB#ValueHistory");
                    LastFault.ChangeFrom(this, faultCode.AsDisplayedValue());
                    inFault = true;
                }
                else
                {
                    // Every cycle without fault rewrites the fault display to NOF.
                    LastFault.ChangeFrom(this, "NOF");
                    inFault = false;
                }
            }
            else if (attributeName == STATE_MOTOR_RUNNING)
            {
                if (attributeStatus == State.eStatus.cStatusOn)
                {
                    lastState.ChangeFrom(this, attributeName);
                    runState.ChangeFrom(this, true);
                    isRunning = true; 
                }
                else
                {
                    isRunning = false;
                    runState.ChangeFrom(this, false);
                }
            }
            else if (attributeName == STATE_PRODUCT_READY)
            {
                // Suppressed while running under forced local so Ready does not replace the
                // freewheel status.
                if (attributeStatus == State.eStatus.cStatusOn && !(isRunning && isForceLocal)) //To avoid Ready to come instead of Freewheel
                {
                    lastState.ChangeFrom(this, "Ready");

                    // this makes the application recovers from a LFF fault auto.
                    IAttribute LFTFaultClear = m_SystemDeviceBrick.ParentDevice.ExtraDataParametersManager.GetAttribute("MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#FaultDetection|PRM#CurrentFault|ATB#value");
                    IAttribute Forcelocalfault = m_SystemDeviceBrick.ParametersManager.GetAttribute("MDL#DeviceParameters|CFG#RAM|PRM#LFT|ATB#DisplayedFactoryValue");
                    // Copies the displayed factory value of LFT into the current-fault display,
                    // clearing a fault left by forced local.
                    LFTFaultClear.ChangeFrom(this, Forcelocalfault.AsDisplayedValue());
                }
            }
            else if (attributeName == STATE_CURRENT_INJECTION)
            {
                if (attributeStatus == State.eStatus.cStatusOn)
                {
                    lastState.ChangeFrom(this, attributeName);
                }
            }
            else if (attributeName == STATE_LOCAL_FORCED)
            {
                if (attributeStatus == State.eStatus.cStatusOn) //Force Run can run Pump Fan Speed even if the Run is disconnected
                {
                    
                    // Stop is issued on every cycle while forced local is ON, and once more below
                    // when connected.
                    m_SystemDeviceBrick.ExecuteSynchronousDeviceService("StopCommandService", null); //stop the motor when force local become ON

                    // Force Local Support: After fault reset, drop off force Local indication and force local added again.
                    IAttribute ForceLocalRun = m_SystemDeviceBrick.ParentDevice.ExtraDataParametersManager.GetAttribute("MDL#Environment|CFG#ATVCommandState|PRM#State_LocalForcingActive|ATB#command.state");
                    lastState.ChangeFrom(this, attributeName);
                    IAttribute isConnectedAttr = m_SystemDeviceBrick.ParentDevice.ExtraDataParametersManager.GetAttribute("MDL#Environment|CFG#ATVCommandState|PRM#State_IsConnected|ATB#command.state");
                    isForceLocal = true;
                    // Only a connected tool sends stop and disconnect commands and disables run;
                    // when disconnected only the flag and status are updated.
                    if (isConnectedAttr.AsBoolean() == true)
                    {
                        IAttribute Commandstop = m_SystemDeviceBrick.ParentDevice.ExtraDataParametersManager.GetAttribute("MDL#Environment|CFG#ATVCommandState|PRM#Command_Stop|ATB#command.state");
                        IAttribute RunEnable_state = m_SystemDeviceBrick.ParentDevice.ExtraDataParametersManager.GetAttribute("MDL#Environment|CFG#ATVCommandState|PRM#State_RunCommandEnabled|ATB#command.state");
                        IAttribute Commanddisconnect = m_SystemDeviceBrick.ParentDevice.ExtraDataParametersManager.GetAttribute("MDL#Environment|CFG#ATVCommandState|PRM#Command_Disconnect|ATB#command.state");
                        IAttribute isLocalForceApplied = m_SystemDeviceBrick.ParentDevice.ExtraDataParametersManager.GetAttribute("MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#ForceLocalStates|PRM#isForceLocalApplied|ATB#value");
                        m_SystemDeviceBrick.ExecuteSynchronousDeviceService("StopCommandService", null); //Stopcommand is required to stop the motor in case of run in progress.
                        Commandstop.ChangeFrom(this, true);
                        Commanddisconnect.ChangeFrom(this, true);
                        RunEnable_state.ChangeFrom(this, false);
                        isLocalForceApplied.ChangeFrom(this, true);
                        ForceLocalRun.ChangeFrom(this, true);
                    }
                }
                else
                {
                    m_SystemDeviceBrick.ParentDevice.ExtraDataParametersManager.GetAttribute("MDL#Environment|CFG#ATVCommandState|PRM#State_LocalForcingActive|ATB#command.state").ChangeFrom(this, false);
                    isForceLocal = false;
                }
            }
            else
            {
                // Reached for every state without its own branch; while in fault the fault status
                // is kept instead of overwritten by the HMIS status.
                if (!inFault)
                {
                    // HMIS 0x0003 and 0x0008 are the same values that mark NST/FST above.
                    if (m_ValueHMIS == 0x0003)
                    {
                        lastState.ChangeFrom(this, "FreeWheel");
                    }
                    else if (m_ValueHMIS == 0x0000)
                    {
                        lastState.ChangeFrom(this, "Auto-tuning");

                    }
                    else if (m_ValueHMIS == 0x0008)
                    {
                        lastState.ChangeFrom(this, "Fast Stop");

                    }
                }
            }
        }
        #endregion //Class's members definition

        /// <summary>
        /// ResetStopButton
        /// code added to fix the issue , STOP button not reset while auto-fault_RESET
        /// </summary>
        private void ResetStopButton()
        {
            // Attributes are looked up once and cached; a failed lookup is retried on the next
            // call.
            if (this.stopStateAttribute == null)
            {
                this.stopStateAttribute = this.m_SystemDeviceBrick.ParentDevice.ExtraDataParametersManager.GetAttribute("MDL#Environment|CFG#CommandStates|PRM#Command.StopState|ATB#command.state");
            }

            if (this.runStateAttribute == null)
            {
                this.runStateAttribute = this.m_SystemDeviceBrick.ParentDevice.ExtraDataParametersManager.GetAttribute("MDL#Environment|CFG#CommandStates|PRM#Command.RunState|ATB#command.state");
            }

            if ((this.stopStateAttribute != null && this.runStateAttribute != null))
            {
                // Equals with boxed booleans is false for any non-boolean value, so no change is
                // made then.
                if ((this.stopStateAttribute.AsObject().Equals(false) && this.runStateAttribute.AsObject().Equals(true)))
                    this.stopStateAttribute.ChangeFrom(this, true);
            }
        }
    }
}
