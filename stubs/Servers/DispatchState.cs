// Stands in for the dispatch server's database: drivers, shifts, orders, stops, registers, chat, archive and calculations, loaded from the data files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ManageDriverShifts;
using ManageRegisters;
using Newtonsoft.Json;
using WelviRex.App.Enums;
using WelviRex.Xchg;

namespace Servers
{
    /// <summary>
    /// One driver of the service as its data file gives it: the password in plain text (the app
    /// sends only a seeded hash of it; a changed password is kept as that hash).
    /// </summary>
    public class DriverRecord
    {
        public string Login;
        public string Password;
        public string PasswordSeed;
        public string PasswordHash;
        public Driver Profile;
        public Car[] Cars;
        public DriverHome[] Homes;
        public DriverOrderTypes[] OrderTypes;
        public CarClasses[] OwnOrderCarClasses;
        public double RateTotal;
        public string UserData;

        [JsonIgnore] public DriverShift Shift;
        [JsonIgnore] public WelviRex.Point Location;
    }

    /// <summary>
    /// What a command or a dispatcher's action does to an order. Stt/SubStt: the new state, if any;
    /// Release: the driver drops it (free again); Close: it goes to the archive; Pay: the fact
    /// payment is taken from the command, or from the taximeter's result it carries; Silent: the
    /// order stays as it is, only the delivery is confirmed (nothing answered or pushed).
    /// </summary>
    public class OrderStep
    {
        public OrderStt? Stt;
        public OrderSubStt? SubStt;
        public bool Release;
        public bool Close;
        public bool Pay;
        public bool Silent;
    }

    /// <summary>
    /// The service's rules, in the app's own vocabulary (enum names), from rules.json.
    /// </summary>
    public class Rules
    {
        /// <summary>Shift operation → Begin, State, Car, End, Open (a session starts: Info, then the
        /// driver's orders are pushed) or Info (also anything not listed).</summary>
        public Dictionary<DriverManageShiftsOperations, string> ShiftOperations = new Dictionary<DriverManageShiftsOperations, string>();
        public DriverShiftStt ShiftBeginState;
        /// <summary>The shift's state while the driver has an order (ShiftBeginState again once he has none).</summary>
        public DriverShiftStt ShiftOnOrderState;
        /// <summary>The Operation a shift result pushed unasked carries.</summary>
        public DriverManageShiftsOperations ShiftPushOperation;
        /// <summary>Stop operation → Join, Leave or Last (to the end of the queue).</summary>
        public Dictionary<DriverManageStopsOperations, string> StopOperations = new Dictionary<DriverManageStopsOperations, string>();
        public OrderStep OrderOffered = new OrderStep();
        public OrderStep PreorderOffered = new OrderStep();
        public OrderStep OrderAssigned = new OrderStep();
        public OrderStep OrderAppointed = new OrderStep();
        public OrderStep OrderCancelled = new OrderStep();
        /// <summary>The state a cancelled order is archived in.</summary>
        public OrderStep OrderArchivedCancelled = new OrderStep();
        /// <summary>The state in which a closed order is withdrawn from its driver: a closing one (the app's
        /// OrdersHelper.EventType gives Closure), so the app tells it completed and puts him on a stop.</summary>
        public OrderStep OrderClosed = new OrderStep();
        public OrderStep OwnOrder = new OrderStep();
        /// <summary>An own order with the taximeter once it has reached the driver: its calculation starts.</summary>
        public OrderStep OwnOrderCalculation = new OrderStep();
        public Dictionary<OrderDriverCommands, OrderStep> OrderCommands = new Dictionary<OrderDriverCommands, OrderStep>();
        public OrderDriverDisappointmentSources CancelSource;
        /// <summary>Utility asked → the answer type the app's processor expects.</summary>
        public Dictionary<UtilityTypes, UtilityTypes> UtilityAnswers = new Dictionary<UtilityTypes, UtilityTypes>();
        public int NearestStopsRadius = 1000;
        /// <summary>Register asked for → the register that answers it.</summary>
        public Dictionary<RegisterTypes, RegisterTypes> RegisterAnswers = new Dictionary<RegisterTypes, RegisterTypes>();
        public MessageType DispatcherMessageType;
        public MessageClasses PushClass = MessageClasses.Mandatory;

        public DriverAuthenticationResult AuthenticationOk = DriverAuthenticationResult.Success;
        public DriverAuthenticationResult AuthenticationRefused = DriverAuthenticationResult.InvalidUserOrPassword;
        public DriverAuthenticationResult AuthenticationInactive = DriverAuthenticationResult.Inactive;
        public DriverRegistrationParametersQueryResult RegistrationParametersOk = DriverRegistrationParametersQueryResult.Success;
        public DriverRegistrationParametersQueryResult RegistrationParametersUnknownProvider = DriverRegistrationParametersQueryResult.Forbidden;
        public DriverRegistrationResult RegistrationAccepted = DriverRegistrationResult.Registering;
        public DriverRegistrationResult RegistrationLoginUsed = DriverRegistrationResult.LoginAlreadyUsed;
        public DriverInfoAcquisitionResult InfoOk = DriverInfoAcquisitionResult.Success;
        public DriverManageShiftsResult ShiftOk = DriverManageShiftsResult.Success;
        public DriverManageShiftsResult ShiftNoActiveShift = DriverManageShiftsResult.NoActiveShift;
        public DriverManageShiftsResult ShiftHasOrder = DriverManageShiftsResult.HasUnfinishedOrder;
        public DriverManageShiftsResult ShiftCarUnknown = DriverManageShiftsResult.NotCorrectParams;
        public DriverManageStopsResult StopOk = DriverManageStopsResult.Success;
        public DriverManageStopsResult StopNotOnShift = DriverManageStopsResult.DriverIsNotOnShift;
        public DriverManageStopsResult StopNotPossible = DriverManageStopsResult.DriverCanNotPerformOperation;
        public OrderInfoAcquisitionResult OrderInfoOk = OrderInfoAcquisitionResult.Success;
        public OrderInfoAcquisitionResult OrderInfoNotFound = OrderInfoAcquisitionResult.OrderIsAbsent;
        public OrderAssignmentToDriverResult AssignmentOk = OrderAssignmentToDriverResult.Success;
        public OrderAssignmentToDriverResult AssignmentOrderAbsent = OrderAssignmentToDriverResult.OrderIsAbsent;
        public OrderAssignmentToDriverResult AssignmentNotOnShift = OrderAssignmentToDriverResult.DriverIsNotOnShift;
        public OrderAssignmentToDriverResult AssignmentTaken = OrderAssignmentToDriverResult.AnotherDriverAssigned;
        public OrderAssignmentToDriverResult AssignmentOnOrder = OrderAssignmentToDriverResult.DriverIsOnOrder;
        public OrderDriverCommandResult CommandOk = OrderDriverCommandResult.Success;
        public OrderDriverCommandResult CommandOrderAbsent = OrderDriverCommandResult.OrderIsAbsent;
        public OrderDriverCommandResult CommandNotOnShift = OrderDriverCommandResult.DriverIsNotOnShift;
        public OrderDriverCommandResult CommandNotAllowed = OrderDriverCommandResult.DriverCanNotPerformOperation;
        public OrderArchiveAcquisitionResult ArchiveOk = OrderArchiveAcquisitionResult.Success;
        public DriverCalcsAcquisitionResult CalcsOk = DriverCalcsAcquisitionResult.Success;
        public DriverShiftInfoAcquisitionResult ShiftInfoOk = DriverShiftInfoAcquisitionResult.Success;
        public DriverShiftInfoAcquisitionResult ShiftInfoAbsent = DriverShiftInfoAcquisitionResult.DriverShiftIsAbsent;
        public DriverChangePasswordResult PasswordOk = DriverChangePasswordResult.Success;
        public DriverChangePasswordResult PasswordRefused = DriverChangePasswordResult.InvalidUserOrPassword;
        public UtilitiesQueryResult UtilitiesOk = UtilitiesQueryResult.Success;
        public DriverChatDataAcquisitionResult ChatOk = DriverChatDataAcquisitionResult.Success;
        public DriverChatDataAcquisitionResult ChatRecipientAbsent = DriverChatDataAcquisitionResult.InvalidRecipient;
        public DriverChatDataAcquisitionResult ChatForbidden = DriverChatDataAcquisitionResult.Forbidden;
        public DriverCommandResult DriverCommandOk = DriverCommandResult.Success;
        public DriverPaymentSystemRegistrationResult PaymentRegistrationUnpaid = DriverPaymentSystemRegistrationResult.Refused;
        public DriverPaymentSystemRegistrationResult PaymentRegistrationAlready = DriverPaymentSystemRegistrationResult.AlreadyRegistered;
        public DriverPaymentBalanceReplenishmentResult ReplenishmentUnpaid = DriverPaymentBalanceReplenishmentResult.AccountCannotBeUsed;
        public DataRegistersQueryResult RegistersOk = DataRegistersQueryResult.Success;
    }

    /// <summary>
    /// Service-wide settings from parameters.json.
    /// </summary>
    public class ServiceParameters
    {
        public string ProviderId;
        public DataDriverProviderParameters Parameters;
        public MobileClientParams MobileClientParams;
        public bool DriverSimplifiedRegistration;
    }

    public class CalcRecord
    {
        public string Login;
        public DataDriverCalc Calc;
    }

    /// <summary>
    /// The newest client the center offers, from ClientInfo.json (read at each use): its version and the
    /// package name, whose files (data/&lt;package&gt;/) the center serves zipped.
    /// </summary>
    public class ClientInfo
    {
        public string versionName;
        public string package;

        public static ClientInfo Load(string dir)
        {
            return DispatchState.Read<ClientInfo>(dir, "ClientInfo.json") ?? new ClientInfo();
        }
    }

    public class DispatchState
    {
        public string Dir;
        public Rules Rules;
        public ServiceParameters Service;
        public List<DriverRecord> Drivers;
        public List<DataOrder> Orders;
        public List<DataOrder> Archive;
        public List<AutoStop> Stops;
        public DataRegistersData Registers;
        public List<DriverChatMessage> Chat;
        public List<CalcRecord> Calcs;
        public List<DriverShift> Shifts;
        /// <summary>Drivers' queues on stops, by stop id, in queue order.</summary>
        public Dictionary<int, List<DriverRecord>> StopQueues = new Dictionary<int, List<DriverRecord>>();
        /// <summary>Drivers whose stop queue changed since they were last told.</summary>
        public HashSet<DriverRecord> Requeued = new HashSet<DriverRecord>();
        public Dictionary<int, HashSet<string>> ChatRead = new Dictionary<int, HashSet<string>>();

        public static DispatchState Load(string dir)
        {
            var state = new DispatchState
            {
                Dir = dir,
                Rules = Read<Rules>(dir, "rules.json") ?? new Rules(),
                Service = Read<ServiceParameters>(dir, "parameters.json") ?? new ServiceParameters(),
                Drivers = Read<List<DriverRecord>>(dir, "drivers.json") ?? new List<DriverRecord>(),
                Orders = Read<List<DataOrder>>(dir, "orders.json") ?? new List<DataOrder>(),
                Archive = Read<List<DataOrder>>(dir, "archive.json") ?? new List<DataOrder>(),
                Stops = Read<List<AutoStop>>(dir, "stops.json") ?? new List<AutoStop>(),
                Registers = Read<DataRegistersData>(dir, "registers.json") ?? new DataRegistersData(),
                Chat = Read<List<DriverChatMessage>>(dir, "chat.json") ?? new List<DriverChatMessage>(),
                Calcs = Read<List<CalcRecord>>(dir, "calcs.json") ?? new List<CalcRecord>(),
                Shifts = Read<List<DriverShift>>(dir, "shifts.json") ?? new List<DriverShift>(),
            };
            foreach (var stop in state.Stops)
                state.StopQueues[stop.RID] = new List<DriverRecord>();
            return state;
        }

        internal static T Read<T>(string dir, string name) where T : class
        {
            var file = Path.Combine(dir, name);
            if (!File.Exists(file))
                return null;
            try
            {
                return JsonConvert.DeserializeObject<T>(File.ReadAllText(file), new TodayConverter());
            }
            catch (Exception ex)
            {
                throw new InvalidDataException($"{file}: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// A data file's date is a date or a day relative to today with its time: "today 05:30",
        /// "today-1 20:00" (the day before).
        /// </summary>
        private class TodayConverter : JsonConverter
        {
            public override bool CanConvert(Type type) { return type == typeof(DateTime) || type == typeof(DateTime?); }

            public override bool CanWrite { get { return false; } }

            public override object ReadJson(JsonReader reader, Type type, object existing, JsonSerializer serializer)
            {
                if (!(reader.Value is string text))
                    return reader.Value;
                var m = Regex.Match(text, @"^today([+-]\d+)? (\d\d:\d\d)$");
                if (!m.Success)
                    return DateTime.Parse(text, CultureInfo.InvariantCulture);
                return DateTime.Today.AddDays(m.Groups[1].Success ? int.Parse(m.Groups[1].Value) : 0) + TimeSpan.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }

        public DriverRecord Driver(string login)
        {
            return Drivers.FirstOrDefault(d => string.Equals(d.Login, login, StringComparison.OrdinalIgnoreCase));
        }

        public DriverRecord DriverById(int rid)
        {
            return Drivers.FirstOrDefault(d => d.Profile?.RID == rid);
        }

        public DriverRecord DriverBySign(int sign)
        {
            return Drivers.FirstOrDefault(d => d.Profile?.DRVSIGN == sign);
        }

        public DataOrder Order(int id)
        {
            return Orders.FirstOrDefault(o => o.OrderId == id);
        }

        public int NextOrderId()
        {
            return Orders.Concat(Archive).Select(o => o.OrderId).DefaultIfEmpty(0).Max() + 1;
        }

        public int NextShiftId()
        {
            return Shifts.Select(s => s.RID).Concat(Drivers.Where(d => d.Shift != null).Select(d => d.Shift.RID)).DefaultIfEmpty(0).Max() + 1;
        }

        public int NextChatId()
        {
            return Chat.Select(c => c.MessageId).DefaultIfEmpty(0).Max() + 1;
        }

        /// <summary>
        /// Free orders are those no driver has and whose state is the offered one.
        /// </summary>
        public bool IsFree(DataOrder order)
        {
            var offered = Offered(order);
            return order.DriverId == 0 && (offered.Stt == null || order.Stt == offered.Stt);
        }

        /// <summary>
        /// The state an order is offered in: a preorder's or any other order's.
        /// </summary>
        public OrderStep Offered(DataOrder order)
        {
            return order.Preorder ? Rules.PreorderOffered : Rules.OrderOffered;
        }

        public void Apply(DataOrder order, OrderStep step)
        {
            if (step.Stt != null)
                order.Stt = step.Stt.Value;
            if (step.SubStt != null)
                order.SubStt = step.SubStt.Value;
        }

        public void Close(DataOrder order)
        {
            order.FactCompleted = order.FactCompleted ?? DateTime.Now;
            Orders.Remove(order);
            Archive.Add(order);
        }

        public void LeaveStop(DriverRecord driver)
        {
            foreach (var queue in StopQueues.Values)
                queue.Remove(driver);
            Renumber();
        }

        /// <summary>
        /// Writes each driver's place on his stop and the stop's queue into his shift and each
        /// stop's car count.
        /// </summary>
        public void Renumber()
        {
            foreach (var stop in Stops)
            {
                var queue = StopQueues[stop.RID];
                stop.NUMBEROFCARS = queue.Count;
                var items = queue.Select((d, i) => new DriverShiftStopQueueItem { STOPORDER = i + 1, DRVSIGN = d.Shift.CURSIGN, DRVID = d.Profile.RID }).ToArray();
                for (var i = 0; i < queue.Count; i++)
                {
                    queue[i].Shift.STOPID = stop.RID;
                    queue[i].Shift.STOPORDER = i + 1;
                    Requeue(queue[i], items);
                }
            }
            foreach (var driver in Drivers.Where(d => d.Shift != null && !StopQueues.Values.Any(q => q.Contains(d))))
            {
                driver.Shift.STOPID = 0;
                driver.Shift.STOPORDER = 0;
                Requeue(driver, null);
            }
        }

        private void Requeue(DriverRecord driver, DriverShiftStopQueueItem[] queue)
        {
            if ((driver.Shift.StopQueue ?? new DriverShiftStopQueueItem[0]).Select(q => q.DRVID).SequenceEqual((queue ?? new DriverShiftStopQueueItem[0]).Select(q => q.DRVID)))
                return;
            driver.Shift.StopQueue = queue;
            Requeued.Add(driver);
        }

        public static double Distance(double lat1, double lon1, double lat2, double lon2)
        {
            const double R = 6371000;
            double dLat = (lat2 - lat1) * Math.PI / 180, dLon = (lon2 - lon1) * Math.PI / 180;
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1 * Math.PI / 180) * Math.Cos(lat2 * Math.PI / 180) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * R * Math.Asin(Math.Sqrt(a));
        }
    }
}
