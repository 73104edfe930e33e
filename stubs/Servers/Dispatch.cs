// Stands in for the taxi service's dispatch server (TCP): answers the driver app's requests from its state, pushes orders and messages, takes a dispatcher's typed lines.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using ManageDriverShifts;
using ManageRegisters;
using MelneRia;
using Newtonsoft.Json;
using WelviRex.App.Enums;
using WelviRex.Xchg;

namespace Servers
{
    public class Dispatch
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore };

        private readonly DispatchState _state;
        private readonly TcpListener _listener;
        private readonly Dictionary<DriverRecord, Session> _sessions = new Dictionary<DriverRecord, Session>();
        private readonly HashSet<string> _delivered = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public Dispatch(DispatchState state, int port)
        {
            _state = state;
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        private Rules Rules { get { return _state.Rules; } }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    client.NoDelay = true;
                    var session = new Session(this, client);
                    Console.WriteLine($"dispatch {session.Name}: connected");
                    new Thread(session.Run) { IsBackground = true, Name = session.Name }.Start();
                }
            }) { IsBackground = true, Name = "dispatch" }.Start();
        }

        public bool FirstDelivery(string messageId)
        {
            lock (_delivered)
                return _delivered.Add(messageId);
        }

        public void Closed(Session session)
        {
            lock (_state)
            {
                if (session.Driver != null && _sessions.TryGetValue(session.Driver, out var current) && current == session)
                    _sessions.Remove(session.Driver);
            }
        }

        private void Push(DriverRecord driver, object data)
        {
            if (driver != null && _sessions.TryGetValue(driver, out var session))
                session.Push(data, Rules.PushClass);
        }

        private IEnumerable<DriverRecord> OnShift()
        {
            return _state.Drivers.Where(d => d.Shift != null).ToList();
        }

        private static T As<T>(object data)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(data, Settings));
        }

        #region requests

        public void Handle(Session session, DataTransport message)
        {
            var name = Session.Tag(message.Data);
            Console.WriteLine($"dispatch {session.Name} -> {name} {Session.Short(message.Data)}");
            if (name == null || !Enum.TryParse<Tags>(name, true, out var tag))
                return;
            lock (_state)
            {
                try
                {
                    switch (tag)
                    {
                        case Tags.DriverAuthentication:
                            Authentication(session, JsonConvert.DeserializeObject<DataDriverAuthentication>(message.Data));
                            return;
                        case Tags.DriverRegistrationParametersQuery:
                            RegistrationParameters(session, JsonConvert.DeserializeObject<DataDriverRegistrationParametersQuery>(message.Data));
                            return;
                        case Tags.DriverRegistration:
                            Registration(session, JsonConvert.DeserializeObject<DataDriverRegistration>(message.Data));
                            return;
                        case Tags.RegistersQuery:
                            session.Answer(Registers(JsonConvert.DeserializeObject<DataRegistersQuery>(message.Data)));
                            return;
                    }
                    var driver = session.Driver;
                    if (driver == null)
                    {
                        Console.WriteLine($"dispatch {session.Name}: {name} before sign-in, ignored");
                        return;
                    }
                    switch (tag)
                    {
                        case Tags.DriverInfoAcquisition:
                            session.Answer(new DataDriverInfoAcquisitionResult { Result = Rules.InfoOk, Profile = driver.Profile, Cars = driver.Cars, Homes = driver.Homes, OrderTypes = driver.OrderTypes, RateTotal = driver.RateTotal });
                            break;
                        case Tags.DriverManageShiftsOperation:
                            Shifts(driver, JsonConvert.DeserializeObject<DataDriverManageShiftsOperation>(message.Data));
                            break;
                        case Tags.DriverCurrentLocation:
                            var location = JsonConvert.DeserializeObject<DataDriverCurrentLocation>(message.Data).Location;
                            if (location != null)
                            {
                                driver.Location = location;
                                if (driver.Shift != null)
                                {
                                    driver.Shift.GPSLAT = location.lat;
                                    driver.Shift.GPSLON = location.lon;
                                    driver.Shift.GPSREQ = DateTime.Now;
                                }
                            }
                            break;
                        case Tags.OrderInfoAcquisition:
                            OrderInfo(session, driver, JsonConvert.DeserializeObject<DataOrderInfoAcquisition>(message.Data));
                            break;
                        case Tags.OrderAssignmentToDriver:
                            Assignment(session, driver, JsonConvert.DeserializeObject<DataOrderAssignmentToDriver>(message.Data));
                            break;
                        case Tags.OrderDriverCommand:
                            OrderCommand(session, driver, JsonConvert.DeserializeObject<DataOrderDriverCommand>(message.Data));
                            break;
                        case Tags.DriverManageStopsOperation:
                            StopsOperation(session, driver, JsonConvert.DeserializeObject<DataDriverManageStopsOperation>(message.Data));
                            break;
                        case Tags.OrderArchiveAcquisition:
                            var archive = JsonConvert.DeserializeObject<DataOrderArchiveAcquisition>(message.Data);
                            session.Answer(new DataOrderArchiveAcquisitionResult { Result = Rules.ArchiveOk, From = archive.From, To = archive.To, Orders = _state.Archive.Where(o => o.DriverId == driver.Profile.RID && Within(o.FactCompleted ?? o.PlannedBegin, archive.From, archive.To)).ToArray() });
                            break;
                        case Tags.DriverCalcsAcquisition:
                            var calcs = JsonConvert.DeserializeObject<DataDriverCalcsAcquisition>(message.Data);
                            session.Answer(new DataDriverCalcsAcquisitionResult { Result = Rules.CalcsOk, From = calcs.From, To = calcs.To, Operations = _state.Calcs.Where(c => Same(c.Login, driver.Login) && Within(c.Calc.OperDateTime, calcs.From, calcs.To)).Select(c => c.Calc).ToArray() });
                            break;
                        case Tags.DriverShiftInfoAcquisition:
                            var id = JsonConvert.DeserializeObject<DataDriverShiftInfoAcquisition>(message.Data).DriverShiftId;
                            var shift = _state.Shifts.Concat(new[] { driver.Shift }).FirstOrDefault(s => s != null && s.RID == id && s.DRVID == driver.Profile.RID);
                            session.Answer(shift == null ? new DataDriverShiftInfoAcquisitionResult { DriverShiftId = id, Result = Rules.ShiftInfoAbsent } : new DataDriverShiftInfoAcquisitionResult { DriverShiftId = id, Result = Rules.ShiftInfoOk, StartDt = shift.STARTDT, EndDt = shift.ENDDT });
                            break;
                        case Tags.DriverChangePassword:
                            var change = JsonConvert.DeserializeObject<DataDriverChangePassword>(message.Data);
                            var allowed = Same(change.Login, driver.Login) && Password(driver, change.PasswordSeed, change.PasswordHash);
                            if (allowed)
                            {
                                driver.Password = null;
                                driver.PasswordSeed = change.NewPasswordSeed;
                                driver.PasswordHash = change.NewPasswordHash;
                            }
                            session.Answer(new DataDriverChangePasswordResult { Login = change.Login, Result = allowed ? Rules.PasswordOk : Rules.PasswordRefused });
                            break;
                        case Tags.UtilitiesQuery:
                            session.Answer(Utilities(JsonConvert.DeserializeObject<DataUtilitiesQuery>(message.Data)));
                            break;
                        case Tags.DriverChatDataAcquisition:
                            Chat(session, driver, JsonConvert.DeserializeObject<DataDriverChatDataAcquisition>(message.Data));
                            break;
                        case Tags.DriverPaymentSystemRegistration:
                            // No payment system behind this stand-in: an account the driver already holds stays as it is, any other is refused.
                            var account = JsonConvert.DeserializeObject<DataDriverPaymentSystemRegistration>(message.Data);
                            var held = account.AccountType == PaymentAccountTypes.BankCard ? driver.Profile.BANKCARDTOKEN : driver.Profile.PAYMENTPHONE;
                            session.Answer(new DataDriverPaymentSystemRegistrationResult { Result = string.IsNullOrEmpty(held) ? Rules.PaymentRegistrationUnpaid : Rules.PaymentRegistrationAlready });
                            break;
                        case Tags.DriverPaymentBalanceReplenishment:
                            // Nothing is funded: the balance stays as it is.
                            var amount = JsonConvert.DeserializeObject<DataDriverPaymentBalanceReplenishment>(message.Data).Amount;
                            session.Answer(new DataDriverPaymentBalanceReplenishmentResult { Result = Rules.ReplenishmentUnpaid, Amount = amount, Fee = 0, Funded = 0, Balance = driver.Profile.BALANCE });
                            break;
                        case Tags.DriverCommand:
                            var command = JsonConvert.DeserializeObject<DataDriverCommand>(message.Data);
                            // The driver's relation to the order's client comes back with the order.
                            foreach (var order in _state.Orders.Concat(_state.Archive).Where(o => command.Command == DriverCommands.SetDriverClientRelations && o.OrderId == command.OrderId && o.DriverId == driver.Profile.RID))
                                order.DriverClientRelation = command.RelationType;
                            session.Answer(new DataDriverCommandResult { Result = Rules.DriverCommandOk });
                            break;
                        case Tags.DriverParameters:
                            var carId = JsonConvert.DeserializeObject<DataDriverParameters>(message.Data).DefaultCarId;
                            if (driver.Cars?.Any(c => c.RID == carId) ?? false)
                                driver.Profile.DEFAULTCAR = carId;
                            // The changed driver data goes back as the answer to a driver info request.
                            goto case Tags.DriverInfoAcquisition;
                        case Tags.DriverUserData:
                            driver.UserData = JsonConvert.DeserializeObject<DataDriverUserData>(message.Data).UserData;
                            break;
                        case Tags.ConfirmationProceeded:
                            break;
                        default:
                            Console.WriteLine($"dispatch {session.Name}: {name} not handled");
                            break;
                    }
                    PushRequeued(null);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"dispatch {session.Name}: {name}: {ex}");
                }
            }
        }

        private static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private static bool Within(DateTime? date, DateTime from, DateTime to)
        {
            return date != null && date >= from && (to == default(DateTime) || date <= to);
        }

        /// <summary>
        /// The app sends hash(password, seed); a password from the data file is hashed the same way,
        /// a changed one is kept as the app's hash with its seed.
        /// </summary>
        private static bool Password(DriverRecord driver, string seed, string hash)
        {
            if (string.IsNullOrEmpty(hash))
                return false;
            if (driver.Password != null)
                return PasswordUtils.GetHash(driver.Password, seed) == hash;
            return driver.PasswordSeed == seed && driver.PasswordHash == hash;
        }

        private bool Provider(string providerId)
        {
            return string.IsNullOrEmpty(_state.Service.ProviderId) || Same(_state.Service.ProviderId, providerId);
        }

        private void Authentication(Session session, DataDriverAuthentication request)
        {
            var driver = _state.Driver(request.Login);
            var client = ClientInfo.Load(_state.Dir);
            var result = new DataDriverAuthenticationResult { Login = request.Login, InitialLogin = request.InitialLogin, ServerVersion = client.versionName, ClientUpdateAvailable = ServerVersion.CompareVersions(client.versionName, request.AppVersion) > 0 };
            if (driver == null || !Provider(request.ProviderId) || !Password(driver, request.PasswordSeed, request.PasswordHash))
                result.Result = Rules.AuthenticationRefused;
            else if (driver.Profile.ACTIVE == 0)
                result.Result = Rules.AuthenticationInactive;
            else
            {
                result.Result = Rules.AuthenticationOk;
                driver.Profile.AppVersion = request.AppVersion;
                driver.Profile.OSVersion = request.OSVersion;
                driver.Profile.PlatformTp = request.PlatformTp;
                driver.Profile.Device = request.Device;
                result.Profile = driver.Profile;
                result.Cars = driver.Cars;
                result.Homes = driver.Homes;
                result.OrderTypes = driver.OrderTypes;
                result.RateTotal = driver.RateTotal;
                result.MobileClientParams = _state.Service.MobileClientParams;
                result.Parameters = As<DataDriverProviderParameters>(_state.Service.Parameters);
                // The settings the app stored here come back at the next first sign-in.
                if (result.Parameters != null)
                {
                    result.Parameters.UserData = request.InitialLogin ? driver.UserData : null;
                    // With none named, the service recommends the newest client its center offers.
                    result.Parameters.RecommendedClientVersion ??= client.versionName;
                }
                if (session.Driver != null && session.Driver != driver)
                    _sessions.Remove(session.Driver);
                session.Driver = driver;
                if (_sessions.TryGetValue(driver, out var previous) && previous != session)
                    ThreadPool.QueueUserWorkItem(_ => previous.Close());
                _sessions[driver] = session;
            }
            Console.WriteLine($"dispatch {session.Name}: sign-in {request.Login}: {result.Result}");
            session.Answer(result);
        }

        private void RegistrationParameters(Session session, DataDriverRegistrationParametersQuery request)
        {
            var p = _state.Service.Parameters;
            session.Answer(new DataDriverRegistrationParametersData
            {
                Result = Provider(request.ProviderId) ? Rules.RegistrationParametersOk : Rules.RegistrationParametersUnknownProvider,
                PhoneMask = p?.PhoneMask,
                PhoneMobilePrefix = p?.PhoneMobilePrefix,
                PhonePrefix = p?.PhonePrefix,
                PhoneStationaryDigits = p?.PhoneStationaryDigits ?? 0,
                DriverPasswordsStrictRequirements = p?.DriverPasswordsStrictRequirements ?? false,
                DriverSimplifiedRegistration = _state.Service.DriverSimplifiedRegistration,
            });
        }

        /// <summary>
        /// A new driver waits, inactive, until the dispatcher activates him ('activate LOGIN').
        /// </summary>
        private void Registration(Session session, DataDriverRegistration request)
        {
            if (string.IsNullOrWhiteSpace(request.Login) || _state.Driver(request.Login) != null)
            {
                session.Answer(new DataDriverRegistrationResult { Login = request.Login, Result = Rules.RegistrationLoginUsed });
                return;
            }
            var rid = _state.Drivers.Select(d => d.Profile.RID).DefaultIfEmpty(0).Max() + 1;
            var carId = _state.Drivers.SelectMany(d => d.Cars ?? new Car[0]).Select(c => c.RID).DefaultIfEmpty(0).Max() + 1;
            var maker = _state.Registers.CarMakers?.FirstOrDefault(m => m.RID == request.CarMaker);
            var model = _state.Registers.CarModels?.FirstOrDefault(m => m.RID == request.CarModel);
            var color = _state.Registers.CarColors?.FirstOrDefault(c => c.RID == request.CarColor);
            var driver = new DriverRecord
            {
                Login = request.Login,
                PasswordSeed = request.PasswordSeed,
                PasswordHash = request.PasswordHash,
                Profile = new Driver { RID = rid, LOGINNM = request.Login, FIRSTNM = request.FirstName, LASTNM = request.LastName, MIDNM = request.MiddleName, WORKPHONE = request.WorkPhone ?? request.ContactPhone, DRVSIGN = _state.Drivers.Select(d => d.Profile.DRVSIGN).DefaultIfEmpty(0).Max() + 1, DEFAULTCAR = carId, CHATENABLED = 0, ACTIVE = 0, CREATED = DateTime.Now },
                Cars = new[] { new Car { RID = carId, NUM = request.CarNumber, MODELCD = request.CarModel, MODELNM = model?.NM, MAKERNM = maker?.NM, MODELYEAR = request.CarYear, COLOR = request.CarColor, COLORNM = color?.NM, NOTE = request.CarNote, ACTIVE = 1, CREATED = DateTime.Now } },
                Homes = new DriverHome[0],
                OrderTypes = new DriverOrderTypes[0],
            };
            _state.Drivers.Add(driver);
            Console.WriteLine($"dispatch: driver {request.Login} registered, waiting for 'activate {request.Login}'");
            session.Answer(new DataDriverRegistrationResult { Login = request.Login, Result = Rules.RegistrationAccepted });
        }

        private DataRegistersData Registers(DataRegistersQuery request)
        {
            var p = _state.Service.Parameters;
            var result = new DataRegistersData
            {
                Result = Rules.RegistersOk,
                HashesOnly = request.HashesOnly,
                Lang = request.Lang,
                TownId = request.TownId != 0 ? request.TownId : p?.Town ?? 0,
                TownName = p?.TownName,
                StreetId = request.StreetId,
                RegisterHashes = new Dictionary<RegisterTypes, string>(),
            };
            _state.Renumber();
            // Each type asked for is answered as the register the rules name for it (the cars on
            // stops are the stops register with its car counts); the answer names what it carries.
            var answered = (request.Requested ?? (RegisterTypes[])Enum.GetValues(typeof(RegisterTypes))).Select(t => Rules.RegisterAnswers.TryGetValue(t, out var a) ? a : t).Distinct().ToArray();
            result.Requested = request.Requested == null ? null : answered;
            foreach (var type in answered)
            {
                var field = typeof(DataRegistersData).GetField(type.ToString());
                if (field == null)
                    continue;
                var value = field.Name == "AutoStops" ? _state.Stops.ToArray() : field.GetValue(_state.Registers);
                if (value == null)
                    value = Array.CreateInstance(field.FieldType.GetElementType(), 0);
                using (var md5 = MD5.Create())
                    result.RegisterHashes[type] = Convert.ToHexString(md5.ComputeHash(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value))));
                if (!request.HashesOnly)
                    field.SetValue(result, value);
            }
            return result;
        }

        private DataDriverManageShiftsResult ShiftResult(DriverRecord driver, DriverManageShiftsOperations operation, DriverManageShiftsResult result)
        {
            var car = driver.Shift == null ? null : driver.Cars?.FirstOrDefault(c => c.RID == driver.Shift.CARID);
            var classes = (car?.CLASSES ?? "").Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(c => Enum.TryParse<CarClasses>(c, true, out var cc) ? (CarClasses?)cc : null).Where(c => c != null).Select(c => c.Value).ToArray();
            return new DataDriverManageShiftsResult { Operation = operation, Result = result, Shift = driver.Shift, ShiftCarClasses = classes, OwnOrderCarClasses = driver.Shift == null ? null : driver.OwnOrderCarClasses };
        }

        private bool HasOrder(DriverRecord driver)
        {
            return _state.Orders.Any(o => o.DriverId == driver.Profile.RID && !o.Preorder);
        }

        /// <summary>
        /// The driver's shift follows the orders he has taken or confirmed (not one only appointed): on order while
        /// he has one, free once the last is gone; a change is pushed as other shift changes are.
        /// </summary>
        private void FollowOrders(DriverRecord driver)
        {
            if (driver?.Shift == null)
                return;
            var busy = _state.Orders.Any(o => o.DriverId == driver.Profile.RID && !o.Preorder && o.Stt != Rules.OrderAppointed.Stt);
            if (busy == (driver.Shift.STT == Rules.ShiftOnOrderState))
                return;
            driver.Shift.STT = busy ? Rules.ShiftOnOrderState : Rules.ShiftBeginState;
            driver.Shift.STTSET = DateTime.Now;
            Push(driver, ShiftResult(driver, Rules.ShiftPushOperation, Rules.ShiftOk));
        }

        private void Shifts(DriverRecord driver, DataDriverManageShiftsOperation request)
        {
            var action = Rules.ShiftOperations.TryGetValue(request.Command, out var a) ? a : "Info";
            var result = Rules.ShiftOk;
            var began = false;
            // A car or a state set with no open shift begins one.
            if ((action == "Car" || action == "State") && driver.Shift == null)
                action = "Begin";
            switch (action)
            {
                case "Begin":
                    if (driver.Shift != null)
                        break;
                    var carId = request.CarId != 0 ? request.CarId : driver.Profile.DEFAULTCAR != 0 ? driver.Profile.DEFAULTCAR : driver.Cars?.FirstOrDefault()?.RID ?? 0;
                    if (!(driver.Cars?.Any(c => c.RID == carId) ?? false))
                    {
                        result = Rules.ShiftCarUnknown;
                        break;
                    }
                    driver.Shift = new DriverShift { RID = _state.NextShiftId(), DRVID = driver.Profile.RID, CARID = carId, CURSIGN = driver.Profile.DRVSIGN, CURTARIFF = driver.Profile.TARIFF, STT = Rules.ShiftBeginState, STTACTIVE = 1, STARTDT = DateTime.Now, STTSET = DateTime.Now, DRVFIRSTNM = driver.Profile.FIRSTNM, DRVLASTNM = driver.Profile.LASTNM, GPSLAT = driver.Location?.lat ?? 0, GPSLON = driver.Location?.lon ?? 0 };
                    began = true;
                    break;
                case "Car":
                    if (HasOrder(driver))
                        result = Rules.ShiftHasOrder;
                    else if (!(driver.Cars?.Any(c => c.RID == request.CarId) ?? false))
                        result = Rules.ShiftCarUnknown;
                    else
                        driver.Shift.CARID = request.CarId;
                    break;
                case "State":
                    if (driver.Shift == null)
                    {
                        result = Rules.ShiftNoActiveShift;
                        break;
                    }
                    driver.Shift.STT = request.State;
                    driver.Shift.STTSET = DateTime.Now;
                    var home = driver.Homes?.FirstOrDefault(h => h.RID == request.HomeId || h.HID == request.HomeId);
                    driver.Shift.DRVHOMEID = home?.RID ?? 0;
                    driver.Shift.DRVHOMENM = home?.NM;
                    driver.Shift.DRVHOMELAT = home?.GPSLAT ?? 0;
                    driver.Shift.DRVHOMELON = home?.GPSLON ?? 0;
                    break;
                case "End":
                    if (driver.Shift == null)
                        result = Rules.ShiftNoActiveShift;
                    else if (HasOrder(driver))
                        result = Rules.ShiftHasOrder;
                    else
                    {
                        _state.LeaveStop(driver);
                        driver.Shift.ENDDT = DateTime.Now;
                        _state.Shifts.Add(driver.Shift);
                        driver.Shift = null;
                    }
                    break;
            }
            _state.Renumber();
            Answer(driver, ShiftResult(driver, request.Command, result));
            PushRequeued(driver);
            // A session that opens learns its driver's orders; a driver on shift is offered the free ones.
            if (action == "Open")
                foreach (var order in _state.Orders.Where(o => o.DriverId == driver.Profile.RID).ToList())
                    Push(driver, As<DataOrderBroadcastedToDriver>(order));
            if (began || action == "Open" && driver.Shift != null)
                foreach (var order in _state.Orders.Where(_state.IsFree).ToList())
                    Push(driver, As<DataOrderBroadcastedToDriver>(order));
        }

        private void Answer(DriverRecord driver, object data)
        {
            if (_sessions.TryGetValue(driver, out var session))
                session.Answer(data);
        }

        private void StopsOperation(Session session, DriverRecord driver, DataDriverManageStopsOperation request)
        {
            var action = Rules.StopOperations.TryGetValue(request.Operation, out var a) ? a : null;
            var result = Rules.StopOk;
            if (driver.Shift == null)
                result = Rules.StopNotOnShift;
            else if (action == "Join")
            {
                if (!_state.StopQueues.TryGetValue(request.StopId, out var queue) || (HasOrder(driver) && !(_state.Service.Parameters?.DriverOnOrderCanSetToStop ?? false)))
                    result = Rules.StopNotPossible;
                else
                {
                    _state.LeaveStop(driver);
                    queue.Add(driver);
                }
            }
            else if (action == "Leave")
                _state.LeaveStop(driver);
            else if (action == "Last")
            {
                var queue = _state.StopQueues.Values.FirstOrDefault(q => q.Contains(driver));
                if (queue == null)
                    result = Rules.StopNotPossible;
                else
                {
                    queue.Remove(driver);
                    queue.Add(driver);
                }
            }
            else
                result = Rules.StopNotPossible;
            _state.Renumber();
            session.Answer(new DataDriverManageStopsResult { Operation = request.Operation, Result = result });
            session.Answer(ShiftResult(driver, Rules.ShiftPushOperation, Rules.ShiftOk));
            PushRequeued(driver);
        }

        /// <summary>
        /// The drivers whose stop queue changed learn their new shift; the one just answered with his is left out.
        /// </summary>
        private void PushRequeued(DriverRecord answered)
        {
            foreach (var other in _state.Requeued.Where(d => d != answered).ToList())
                Push(other, ShiftResult(other, Rules.ShiftPushOperation, Rules.ShiftOk));
            _state.Requeued.Clear();
        }

        private void OrderInfo(Session session, DriverRecord driver, DataOrderInfoAcquisition request)
        {
            var archived = false;
            var order = request.Archived ? null : _state.Order(request.OrderId);
            if (order == null)
            {
                order = _state.Archive.FirstOrDefault(o => o.OrderId == request.OrderId);
                archived = order != null;
            }
            if (order != null && order.DriverId != driver.Profile.RID && !_state.IsFree(order))
                order = null;
            if (order == null)
            {
                session.Answer(new DataOrderInfoAcquisitionResult { OrderId = request.OrderId, Result = Rules.OrderInfoNotFound, Archived = request.Archived });
                return;
            }
            var result = As<DataOrderInfoAcquisitionResult>(order);
            result.Result = Rules.OrderInfoOk;
            result.Archived = archived;
            session.Answer(result);
        }

        private void Assignment(Session session, DriverRecord driver, DataOrderAssignmentToDriver request)
        {
            var order = _state.Order(request.OrderId);
            OrderAssignmentToDriverResult result;
            if (order == null)
                result = Rules.AssignmentOrderAbsent;
            else if (driver.Shift == null)
                result = Rules.AssignmentNotOnShift;
            else if (order.DriverId != 0 && order.DriverId != driver.Profile.RID || order.DriverId == 0 && !_state.IsFree(order))
                result = Rules.AssignmentTaken;
            else if (!order.Preorder && _state.Orders.Any(o => o != order && o.DriverId == driver.Profile.RID && !o.Preorder) && !(_state.Service.Parameters?.DriverCanAssignOrderWhenIsOnOrder ?? false))
                result = Rules.AssignmentOnOrder;
            else
            {
                result = Rules.AssignmentOk;
                order.DriverId = driver.Profile.RID;
                order.AppointmentDuration = request.WaitingDuration;
                order.Acquired = DateTime.Now;
                _state.Apply(order, Rules.OrderAssigned);
                _state.LeaveStop(driver);
            }
            var answer = order == null ? new DataOrderAssignmentToDriverResult { OrderId = request.OrderId } : As<DataOrderAssignmentToDriverResult>(order);
            answer.Result = result;
            session.Answer(answer);
            if (result != Rules.AssignmentOk)
                return;
            FollowOrders(driver);
            // The others see the order taken.
            foreach (var other in OnShift().Where(d => d != driver))
                Push(other, As<DataOrderBroadcastedToDriver>(order));
        }

        private void OrderCommand(Session session, DriverRecord driver, DataOrderDriverCommand request)
        {
            var step = Rules.OrderCommands.TryGetValue(request.Command, out var s) ? s : null;
            var answer = new DataOrderDriverCommandResult { Command = request.Command, OrderId = request.OrderId, Result = Rules.CommandOk };
            DataOrder order;
            if (request.NewOrder != null)
            {
                // The driver's own order, with the passenger he found.
                if (driver.Shift == null)
                {
                    answer.Result = Rules.CommandNotOnShift;
                    session.Answer(answer);
                    return;
                }
                order = new DataOrder { OrderId = _state.NextOrderId(), DriverId = driver.Profile.RID, ByDriver = true, Source = OrderSources.Driver, CarClass = request.NewOrder.CarClass, UseTaximeter = request.NewOrder.UseTaximeter, PlannedBegin = DateTime.Now, FactBegin = DateTime.Now, Acquired = DateTime.Now, From = request.NewOrder.StartPoint == null ? null : new ObjectPointFrom { Coordinates = request.NewOrder.StartPoint } };
                _state.Apply(order, Rules.OwnOrder);
                _state.Orders.Add(order);
                if (order.UseTaximeter)
                {
                    // The order reaches the driver first, then its calculation starts: the app
                    // opens the taximeter on that change.
                    Push(driver, As<DataOrderBroadcastedToDriver>(order));
                    _state.Apply(order, Rules.OwnOrderCalculation);
                }
                _state.LeaveStop(driver);
                answer.OrderId = order.OrderId;
            }
            else
            {
                order = _state.Order(request.OrderId);
                if (order == null)
                {
                    answer.Result = Rules.CommandOrderAbsent;
                    session.Answer(answer);
                    return;
                }
                if (order.DriverId != driver.Profile.RID)
                {
                    answer.Result = Rules.CommandNotAllowed;
                    session.Answer(answer);
                    return;
                }
            }
            // The fare the command names (an own order's billing fare too), else on a paying step the
            // taximeter's result, what its screen showed.
            var payment = request.FactPayment != 0 || !(step?.Pay ?? false) ? request.FactPayment : (int)Math.Round(request.TaximeterCalculations?.Last?.TotalCostToCalc ?? 0);
            if ((step?.Pay ?? false) || payment != 0)
            {
                order.FactPayment = payment != 0 ? payment : order.FactPayment;
                order.FactDistance = request.FactDistance != 0 ? request.FactDistance : order.FactDistance;
                order.FactDuration = request.FactDuration != 0 ? request.FactDuration : order.FactDuration;
                order.FactWait = request.FactWait != 0 ? request.FactWait : order.FactWait;
            }
            if (step != null)
                _state.Apply(order, step);
            if (request.TaximeterCalculations != null)
                order.TaximeterCalculations = JsonConvert.SerializeObject(request.TaximeterCalculations, Settings);
            if (request.WaitingDuration != 0)
                order.AppointmentDuration = request.WaitingDuration;
            if (step?.Silent ?? false)
                return;

            // The changed order goes out before the answer, so the app names the new state.
            if (step?.Release ?? false)
            {
                order.DriverId = 0;
                _state.Apply(order, _state.Offered(order));
                foreach (var other in OnShift())
                    Push(other, As<DataOrderBroadcastedToDriver>(order));
            }
            else if (step?.Close ?? false)
            {
                // A closed order is withdrawn from its driver in the state of its closure; the
                // archive keeps the closing step's state.
                var closed = As<DataOrderDisappointedFromDriver>(order);
                _state.Apply(closed, Rules.OrderClosed);
                _state.Close(order);
                Push(driver, closed);
            }
            else
                Push(driver, As<DataOrderBroadcastedToDriver>(order));
            session.Answer(answer);
            // An order confirmed, his own, given back or closed changes what the driver is doing.
            if (request.NewOrder != null || request.Command == OrderDriverCommands.Confirmation || (step?.Release ?? false) || (step?.Close ?? false))
                FollowOrders(driver);
        }

        private DataUtilitiesResult Utilities(DataUtilitiesQuery request)
        {
            var p = _state.Service.Parameters;
            var result = new DataUtilitiesResult
            {
                Result = Rules.UtilitiesOk,
                Requested = Rules.UtilityAnswers.TryGetValue(request.Requested, out var r) ? r : request.Requested,
                Lang = request.Lang,
                TownId = request.TownId != 0 ? request.TownId : p?.Town ?? 0,
                TownName = request.TownName ?? p?.TownName,
                StreetId = request.StreetId,
                StreetName = request.StreetName,
                House = request.House,
            };
            _state.Renumber();
            if (request.Location != null)
            {
                // Stops near the place, nearest first.
                result.AutoStops = _state.Stops.Where(s => s.ACTIVE == 0)
                    .Select(s => new { s, d = DispatchState.Distance(request.Location.lat, request.Location.lon, s.GPSLAT, s.GPSLON) })
                    .Where(x => x.d <= Rules.NearestStopsRadius).OrderBy(x => x.d).Select(x => x.s).ToArray();
            }
            else
            {
                // An address is found among the places the service knows: its stops and drivers' homes.
                var places = _state.Stops.Select(s => new { s.STREETID, s.STREETNM, s.HOUSE, s.GPSLAT, s.GPSLON })
                    .Concat(_state.Drivers.SelectMany(d => d.Homes ?? new DriverHome[0]).Select(h => new { h.STREETID, h.STREETNM, h.HOUSE, h.GPSLAT, h.GPSLON }));
                result.Points = places.Where(x => (request.StreetId != 0 && x.STREETID == request.StreetId || Same(x.STREETNM, request.StreetName)) && (string.IsNullOrEmpty(request.House) || Same(x.HOUSE, request.House)))
                    .Select(x => new WelviRex.PointNearly(x.HOUSE, x.GPSLAT, x.GPSLON)).ToArray();
            }
            return result;
        }

        private bool Visible(DriverChatMessage message, DriverRecord driver)
        {
            var rid = driver.Profile.RID;
            return message.DriverFromId == rid || message.DriverToId == rid || message.DriverToId == 0 && message.UserToId <= 0;
        }

        private HashSet<string> ReadBy(DriverRecord driver)
        {
            if (!_state.ChatRead.TryGetValue(driver.Profile.RID, out var read))
                _state.ChatRead[driver.Profile.RID] = read = new HashSet<string>();
            return read;
        }

        private void Chat(Session session, DriverRecord driver, DataDriverChatDataAcquisition request)
        {
            var result = new DataDriverChatDataAcquisitionResult { Result = Rules.ChatOk };
            var read = ReadBy(driver);
            foreach (var id in request.Readed ?? new int[0])
                read.Add(id.ToString());
            if (request.NewMessage != null)
            {
                var recipient = request.NewMessageRecipientDriverSign != 0 ? _state.DriverBySign(request.NewMessageRecipientDriverSign) : null;
                if (driver.Profile.CHATENABLED != 0)
                    result.Result = Rules.ChatForbidden;
                else if (request.NewMessageRecipientDriverSign != 0 && recipient == null)
                {
                    result.Result = Rules.ChatRecipientAbsent;
                    result.NewMessageRecipientDriverSign = request.NewMessageRecipientDriverSign;
                }
                else
                {
                    var message = request.NewMessage;
                    message.MessageId = _state.NextChatId();
                    message.Created = DateTime.Now;
                    message.DriverFromId = driver.Profile.RID;
                    message.DriverFromName = $"{driver.Profile.DRVSIGN} {driver.Profile.FIRSTNM}";
                    message.DriverToId = recipient?.Profile.RID ?? 0;
                    message.DriverToName = recipient == null ? null : $"{recipient.Profile.DRVSIGN} {recipient.Profile.FIRSTNM}";
                    // Without a call sign a line (an SOS too) is to everyone, the app's "All" (a user below 0); a call-back request is to the dispatcher.
                    var callBack = message.MessageType == MessageType.DriverSOSMessage && JsonConvert.DeserializeObject<SOSDataBlock>(message.MessageText).RequestCall;
                    message.UserToId = recipient != null ? 0 : callBack ? DispatcherId : -1;
                    message.UserToName = callBack ? DispatcherName : null;
                    _state.Chat.Add(message);
                    read.Add(message.MessageId.ToString());
                    result.TodayMessagesAddNew = true;
                    result.TodayMessagesUnreaded = new[] { message };
                    foreach (var other in recipient != null ? new[] { recipient } : _sessions.Keys.Where(d => d != driver && Visible(message, d)).ToArray())
                        Push(other, new DataDriverChatDataAcquisitionResult { Result = Rules.ChatOk, TodayMessagesAddNew = true, TodayMessagesUnreaded = new[] { message } });
                    if (recipient == null)
                        Console.WriteLine($"CHAT from {driver.Login} ({message.MessageType}): {message.MessageText}");
                }
            }
            var visible = _state.Chat.Where(m => Visible(m, driver)).ToList();
            if (request.TodayMessagesAcquisition)
            {
                result.TodayMessagesAcquisition = true;
                var today = visible.Where(m => m.Created.Date == DateTime.Today).ToList();
                result.TodayMessagesReaded = today.Where(m => read.Contains(m.MessageId.ToString())).ToArray();
                result.TodayMessagesUnreaded = (result.TodayMessagesUnreaded ?? new DriverChatMessage[0]).Concat(today.Where(m => !read.Contains(m.MessageId.ToString()))).Distinct().ToArray();
            }
            if (request.ArchiveDatesAcquisition)
            {
                result.ArchiveDatesAcquisition = true;
                result.ArchiveDates = visible.Select(m => m.Created.Date).Where(d => d < DateTime.Today).Distinct().OrderBy(d => d).ToArray();
            }
            if (request.ArchiveDate != null)
            {
                result.ArchiveDate = request.ArchiveDate;
                result.ArchiveMessages = visible.Where(m => m.Created.Date == request.ArchiveDate.Value.Date).ToArray();
            }
            session.Answer(result);
        }

        #endregion

        #region dispatcher

        /// <summary>The dispatcher as a chat user.</summary>
        private const int DispatcherId = 1;
        private const string DispatcherName = "Dispatcher";

        public const string Help = "drivers | orders | archive | stops | new LAT LON PAYMENT STREET HOUSE (a free order for now, PAYMENT in hundredths) | offer ORDER | assign ORDER LOGIN | cancel ORDER | chat LOGIN|* TEXT | message LOGIN AMOUNT TEXT (balance change) | activate LOGIN | quit";

        /// <summary>
        /// One typed line of the dispatcher; returns what to print.
        /// </summary>
        public string Dispatcher(string line)
        {
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return "";
            lock (_state)
            {
                switch (words[0])
                {
                    case "drivers":
                        return string.Join("\n", _state.Drivers.Select(d => $"{d.Login} rid={d.Profile.RID} sign={d.Profile.DRVSIGN} active={d.Profile.ACTIVE} online={_sessions.ContainsKey(d)} shift={(d.Shift == null ? "-" : $"{d.Shift.RID} {d.Shift.STT} car={d.Shift.CARID} stop={d.Shift.STOPID}/{d.Shift.STOPORDER}")} balance={d.Profile.BALANCE}"));
                    case "orders":
                    case "archive":
                        return string.Join("\n", (words[0] == "orders" ? _state.Orders : _state.Archive).Select(o => $"{o.OrderId} {o.Stt}/{o.SubStt} driver={o.DriverId} from={o.From?.StreetName} {o.From?.House} pay={o.FactPayment} wait={o.FactWait} preorder={o.Preorder}"));
                    case "stops":
                        _state.Renumber();
                        return string.Join("\n", _state.Stops.Select(s => $"{s.RID} {s.NM} cars={s.NUMBEROFCARS}: {string.Join(", ", _state.StopQueues[s.RID].Select(d => d.Login))}"));
                    case "new":
                    {
                        var order = new DataOrder
                        {
                            OrderId = _state.NextOrderId(),
                            FactPayment = int.Parse(words[3]),
                            UseTaximeter = _state.Service.Parameters?.UseTaximeter ?? false,
                            Source = OrderSources.Phone,
                            From = new ObjectPointFrom { Coordinates = new WelviRex.Point(double.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture), double.Parse(words[2], System.Globalization.CultureInfo.InvariantCulture)), StreetName = words.ElementAtOrDefault(4), House = words.ElementAtOrDefault(5) },
                        };
                        _state.Orders.Add(order);
                        return Offer(order);
                    }
                    case "offer":
                        return Offer(OrderOf(words));
                    case "assign":
                    {
                        var order = OrderOf(words);
                        var driver = DriverOf(words, 2);
                        if (driver.Shift == null)
                            return $"{driver.Login} is not on shift";
                        order.DriverId = driver.Profile.RID;
                        order.Acquired = DateTime.Now;
                        _state.Apply(order, Rules.OrderAppointed);
                        _state.LeaveStop(driver);
                        Push(driver, As<DataOrderAppointedToDriver>(order));
                        PushRequeued(null);
                        foreach (var other in OnShift().Where(d => d != driver))
                            Push(other, As<DataOrderBroadcastedToDriver>(order));
                        return $"order {order.OrderId} appointed to {driver.Login}";
                    }
                    case "cancel":
                    {
                        var order = OrderOf(words);
                        _state.Apply(order, Rules.OrderCancelled);
                        var cancelled = As<DataOrderDisappointedFromDriver>(order);
                        cancelled.DisappointmentSource = Rules.CancelSource;
                        var driver = _state.DriverById(order.DriverId);
                        foreach (var d in driver != null ? new[] { driver } : OnShift())
                            Push(d, cancelled);
                        _state.Apply(order, Rules.OrderArchivedCancelled);
                        _state.Close(order);
                        FollowOrders(driver);
                        return $"order {order.OrderId} cancelled";
                    }
                    case "chat":
                    {
                        var to = words[1] == "*" ? null : DriverOf(words, 1);
                        var message = new DriverChatMessage { MessageId = _state.NextChatId(), Created = DateTime.Now, MessageType = Rules.DispatcherMessageType, MessageText = string.Join(" ", words.Skip(2)), UserFromId = DispatcherId, UserFromName = DispatcherName, DriverToId = to?.Profile.RID ?? 0, DriverToName = to?.Profile.FIRSTNM };
                        _state.Chat.Add(message);
                        foreach (var d in to != null ? new[] { to } : _state.Drivers.ToArray())
                            Push(d, new DataDriverChatDataAcquisitionResult { Result = Rules.ChatOk, TodayMessagesAddNew = true, TodayMessagesUnreaded = new[] { message } });
                        return $"chat line {message.MessageId} sent";
                    }
                    case "message":
                    {
                        var driver = DriverOf(words, 1);
                        var amount = long.Parse(words[2]);
                        driver.Profile.BALANCE += amount;
                        var details = string.Join(" ", words.Skip(3));
                        _state.Calcs.Add(new CalcRecord { Login = driver.Login, Calc = new DataDriverCalc { OperDateTime = DateTime.Now, BalanceAddition = amount, BalanceAfter = driver.Profile.BALANCE, BonusesAfter = driver.Profile.BONUSES, Description = details, DriverShiftId = driver.Shift?.RID ?? 0, OperType = amount >= 0 ? DriverCalculationOperation.Acquisition : DriverCalculationOperation.Spending, OperSource = DriverCalculationSource.BalanceCorrection } });
                        Push(driver, new DataServerMessage { Type = ServerMessageTypes.DriverBalanceChange, Values = new Dictionary<ServerMessageValues, string> { { ServerMessageValues.BalanceAddition, (amount / 100d).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) }, { ServerMessageValues.Description, details } } });
                        return $"{driver.Login} balance {driver.Profile.BALANCE}";
                    }
                    case "activate":
                    {
                        var driver = DriverOf(words, 1);
                        driver.Profile.ACTIVE = 1;
                        return $"{driver.Login} active";
                    }
                    default:
                        return Help;
                }
            }
        }

        private DataOrder OrderOf(string[] words)
        {
            return _state.Order(int.Parse(words[1])) ?? throw new ArgumentException($"no order {words[1]}");
        }

        private DriverRecord DriverOf(string[] words, int index)
        {
            return _state.Driver(words[index]) ?? throw new ArgumentException($"no driver {words[index]}");
        }

        /// <summary>
        /// The order becomes free and goes to every driver on shift.
        /// </summary>
        private string Offer(DataOrder order)
        {
            var driver = _state.DriverById(order.DriverId);
            if (driver != null)
            {
                var withdrawn = As<DataOrderDisappointedFromDriver>(order);
                withdrawn.DisappointmentSource = Rules.CancelSource;
                Push(driver, withdrawn);
            }
            order.DriverId = 0;
            _state.Apply(order, _state.Offered(order));
            FollowOrders(driver);
            var drivers = OnShift().ToList();
            foreach (var d in drivers)
                Push(d, As<DataOrderBroadcastedToDriver>(order));
            return $"order {order.OrderId} offered to {drivers.Count} driver(s) on shift";
        }

        #endregion
    }
}
