// Stand-in for the IEC 60870-5-104 driver of the OPC server (the driver behind Melnoro.Channel.Direct.IEC's BaseValneviaDrvChannel), which
// can't be had. It keeps the driver's objects (a channel, its devices, their parameters and TU objects, each with
// the properties Melnoro.Channel.Direct.IEC names by id) and answers the values handed to it on one worker thread, in order, by talking to
// the controller through Iec10X: activity/quality open or close the link (fault, then quality), the config data
// property carries files (2-byte file number, body; answer: number + status byte, or number + content), the request
// property reads a parameter into its current value, the send request writes its value (status 6, then 7), the
// TU value sends a single command (status 6, 7, 10), group and interval run a periodic interrogation.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using lib60870;
using lib60870.CS101;
using Melnoro.Channel.Direct.IEC;
using Melnoro.IecLibrary;
using OPCBase;

namespace IecDriver
{
    public class IecDriverChannel : BaseValneviaDrvChannel, IDisposable
    {
        public const int Activity = 0x41, Request = 0x5e, SendRequest = 85, Fault = 0x193, Quality = 0x19a,
            Host = 0x2e6, Port = 0x2e7, ConfigData = 740, FileLength = 0x2ff, FilePointer = 0x300, Address = 0x680,
            ValueType = 0x67f, Status = 0x693, Group = 0x6a3, Interval = 0x6f9, TuValue = 1679, TuSelect = 1681,
            TuGroupSelect = 1860, TuAccept = 0x745, TuGroupUserId = 610, Value = 100, CurrentValue = 101;

        private readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();
        private readonly System.Threading.Thread _worker;
        private readonly Dictionary<IObject, Iec10X> _links = new Dictionary<IObject, Iec10X>();
        private readonly Dictionary<IObject, Timer> _polls = new Dictionary<IObject, Timer>();
        private int _ids;

        public IecDriverChannel()
        {
            Channel = NewObject(ObjectType.Channel, 0, "Канал", null, Activity);
            _worker = new System.Threading.Thread(() =>
            {
                foreach (Action action in _work.GetConsumingEnumerable())
                {
                    try { action(); }
                    catch (Exception) { }
                }
            }) { IsBackground = true };
            _worker.Start();
        }

        public IObject Channel { get; }

        public IObject AddDevice(string name)
        {
            IObject device = NewObject(ObjectType.KP, 0, name, Channel, Host, Port, Address, Fault, Quality, ConfigData,
                FileLength, FilePointer, Group, Interval);
            NewObject(ObjectType.Object, TuGroupUserId, "ТУ", device, TuGroupSelect);
            return device;
        }

        public IObject AddParameter(IObject device, uint address)
        {
            IObject parameter = NewObject(ObjectType.Input, 0, "П" + address, device, Address, ValueType, Request, SendRequest, Status, Value, CurrentValue);
            parameter.PropertyByID(Address).Set(this, address, DateTime.Now, (short)QualityType.Good, false, false);
            return parameter;
        }

        public IObject AddTu(IObject device, uint address)
        {
            IObject tu = NewObject(ObjectType.Input, 0, "ТУ" + address, device.Children.First(o => o.Definition.UserID == TuGroupUserId),
                Address, TuValue, TuSelect, TuAccept, Status);
            tu.PropertyByID(Address).Set(this, address, DateTime.Now, (short)QualityType.Good, false, false);
            return tu;
        }

        public override void SetProperties(params IProperty[] properties)
        {
            var values = properties.Select(p => Tuple.Create(p, p.Value)).ToArray();
            _work.Add(() =>
            {
                foreach (var value in values)
                    Handle(value.Item1, value.Item2);
            });
        }

        public void Dispose()
        {
            _work.CompleteAdding();
            _worker.Join(5000);
            lock (_polls)
            {
                foreach (Timer timer in _polls.Values) timer.Dispose();
                _polls.Clear();
            }
            foreach (Iec10X link in _links.Values) link.Disconnect();
        }

        private void Handle(IProperty property, object value)
        {
            IObject owner = property.Owner;
            switch (property.Definition.ID)
            {
                case Activity:
                    if (Convert.ToInt32(value) == 0)
                        foreach (IObject device in owner.Children.Where(_links.ContainsKey).ToList())
                        {
                            _links[device].Disconnect();
                            _links.Remove(device);
                        }
                    break;
                case Quality:
                    Open(owner);
                    break;
                case ConfigData:
                    File(owner, (byte[])value);
                    break;
                case Request:
                    ParamVariant read = null;
                    if (Link(owner.Parent).ReadParam((int)AddressOf(owner), ref read))
                        Answer(owner, CurrentValue, read.Value);
                    break;
                case SendRequest:
                    Answer(owner, Status, 6);
                    Answer(owner, Status, Link(owner.Parent).WriteParam((int)AddressOf(owner), ToVariant(owner.PropertyByID(Value).Value)) ? 7 : 0);
                    break;
                case TuValue:
                    Answer(owner, Status, 6);
                    var command = new ParamVariant();
                    command.SetValue(Convert.ToInt32(value) != 0);
                    if (Link(owner.Parent.Parent).WriteParam((int)AddressOf(owner), command))
                    {
                        Answer(owner, Status, 7);
                        Answer(owner, Status, 10);
                    }
                    else
                    {
                        Answer(owner, Status, 0);
                    }
                    break;
                case Interval:
                    Poll(owner, Convert.ToInt32(value));
                    break;
            }
        }

        private void Open(IObject device)
        {
            if (_links.TryGetValue(device, out Iec10X old)) old.Disconnect();
            var link = new Iec10X();
            _links[device] = link;
            bool connected = link.Configure(Convert.ToInt32(device.PropertyByID(Address).Value ?? 1),
                                            (string)device.PropertyByID(Host).Value, Convert.ToInt32(device.PropertyByID(Port).Value))
                             && link.IsConnected();
            Answer(device, Fault, connected ? 0 : 1);
            Answer(device, Quality, connected ? (int)QualityType.Good : (int)QualityType.Bad);
        }

        private void File(IObject device, byte[] data)
        {
            int number = data[0] | (data[1] << 8);
            if (number == 0) return;
            Iec10X link = Link(device);
            if (data.Length > 2)
            {
                byte[] content = data.Skip(2).ToArray();
                device.PropertyByID(FileLength).Set(this, (uint)content.Length, DateTime.Now, (short)QualityType.Good, false, false);
                bool sent = link.WriteFile(number, content, (n, done) => Answer(device, FilePointer, (uint)(content.Length - done)));
                Answer(device, ConfigData, new[] { data[0], data[1], (byte)(sent ? 0 : 1) });
            }
            else
            {
                byte[] content = null;
                Answer(device, ConfigData, link.ReadFile(number, ref content)
                    ? new[] { data[0], data[1] }.Concat(content).ToArray()
                    : new[] { data[0], data[1], (byte)1 });
            }
        }

        private void Poll(IObject device, int intervalMs)
        {
            lock (_polls)
            {
                if (_polls.TryGetValue(device, out Timer timer)) timer.Dispose();
                _polls.Remove(device);
                if (intervalMs <= 0) return;
                byte qoi = (byte)(QualifierOfInterrogation.STATION + Convert.ToInt32(device.PropertyByID(Group).Value ?? 0));
                _polls[device] = new Timer(_ =>
                {
                    // Dispose may complete the queue between the check and the Add (a timer thread must not throw)
                    try { if (!_work.IsAddingCompleted) _work.Add(() => Interrogate(device, qoi)); }
                    catch (InvalidOperationException) { }
                }, null, 0, intervalMs);
            }
        }

        private void Interrogate(IObject device, byte qoi)
        {
            var values = new Dictionary<int, ParamVariant>();
            if (!Link(device).Interrogation(qoi, ref values)) return;
            foreach (IObject parameter in device.Children.Where(o => o.PropertyByID(CurrentValue) != null))
                if (values.TryGetValue((int)AddressOf(parameter), out ParamVariant value))
                    Answer(parameter, CurrentValue, value.Value);
        }

        private Iec10X Link(IObject device)
        {
            return _links[device];
        }

        private static uint AddressOf(IObject obj)
        {
            return Convert.ToUInt32(obj.PropertyByID(Address).Value);
        }

        private static ParamVariant ToVariant(object value)
        {
            var variant = new ParamVariant();
            switch (value)
            {
                case bool b: variant.SetValue(b); break;
                case byte b: variant.SetValue(b); break;
                case short s: variant.SetValue(s); break;
                case ushort s: variant.SetValue(s); break;
                case int i: variant.SetValue(i); break;
                case uint i: variant.SetValue(i); break;
                case float f: variant.SetValue(f); break;
                case double d: variant.SetValue(d); break;
                case string s: variant.SetValue(s); break;
                default: variant.SetValue((byte[])value); break;
            }
            return variant;
        }

        private void Answer(IObject obj, int propertyId, object value)
        {
            obj.PropertyByID(propertyId).Set(this, value, DateTime.Now, (short)QualityType.Good, false, true);
        }

        private IObject NewObject(ObjectType type, int userId, string name, IObject parent, params int[] propertyIds)
        {
            var definitions = propertyIds.Select(id => (IPropertyDefinition)new PropertyDefinition(id,
                id == Value ? "Значение" : id == CurrentValue ? "Значение_текущее" : "P" + id, "", null, null,
                PropertyAccessRight.ReadWrite, PropertyValueType.Empty, true, false, 0, false, 0, false, PropertyVisibility.Anywhere, false)).ToList();
            var obj = new OPCBase.Object(Interlocked.Increment(ref _ids), 0, name, "", null, null,
                new ObjectDefinition(Interlocked.Increment(ref _ids), type, userId, name, name, 0, 0, definitions), parent);
            foreach (IPropertyDefinition definition in definitions)
                new Property(Interlocked.Increment(ref _ids), obj, definition, null, DateTime.Now, QualityType.Good);
            return obj;
        }
    }
}
