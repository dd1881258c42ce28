/*
 * Scans an address space for problems on a background task and keeps scanning as the space
 * changes. ScanLoop queues every root in a shared DiagnosticsContext, then pops objects one at a
 * time, runs each registered scanner on them, stores the problems found and queues the objects'
 * link targets. Once the queue is empty it waits on the context's change event. Address-space
 * events add affected objects to a rescan set, and a separate task drains that set by queuing each
 * object and its ancestors in the context. Problems the context reports as detected or resolved
 * are forwarded through this service's own events, and one lock, _guard, covers the lists, the
 * task reference and the rescan set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Grid;
using CommonServiceLocator;
using NLog;
using Thread.Utils;

namespace Melnoro.Model.Services.Diagnostics
{

    public class DiagnosticsService : CancelableServiceBase
    {
        /// <summary>
        /// Monitor lock for the scanner and resolver lists, _scanningTask, _rescanSet and
        /// _rescanThreadRunning; Monitor is re-entrant, so handlers that hold it can call
        /// StartRescanThread.
        /// </summary>
        private readonly object _guard;
        /// <summary>
        /// Null means stopped: IsStopped tests only this reference, and Stop clears it even if the
        /// loop has not yet ended.
        /// </summary>
        private Task _scanningTask;

        private readonly DiagnosticsContext _context;

        private readonly List<IProblemScanner> _scanners;
        private readonly List<IProblemResolver> _resolvers;
        private IAddressSpace _addressSpace;

        private readonly Logger _logger;

        /// <summary>
        /// Objects waiting to be requeued with their ancestors; being a set, repeated events for
        /// one object before the rescan task reaches it give one entry.
        /// </summary>
        private readonly HashSet<IObjectBase> _rescanSet;
        /// <summary>
        /// True while a RescanThreadProc task is draining _rescanSet; it is checked and changed
        /// only under _guard, so at most one such task runs.
        /// </summary>
        private bool _rescanThreadRunning;

        /// <summary>
        /// While true, Start returns without starting; ScanLoop sets it on entry, Stop writes its
        /// argument (false by default) and UnlockStart clears it.
        /// </summary>
        private bool _block_start = false;

        private DiagnosticState _state;

        public event EventHandler<EventArgs> Completed;
        public event EventHandler<EventArgs> Stopped;
        public event EventHandler<NewProblemsEventArgs> ProblemsDetected;
        public event EventHandler<ResolvedProblemsEventArgs> ProblemsResolved;
        public DiagnosticState State { get { return _state; } }

        public DiagnosticsService(IServiceLocator locator, IEnumerable<IProblemScanner> scanners)
            : base(locator, scanners.IsNullOrEmpty() ? 0 : scanners.Count())
        {
            _scanners = new List<IProblemScanner>();
            if (!scanners.IsNullOrEmpty())
            {
                _scanners.InsertRange(0, scanners);
            }
            _resolvers = new List<IProblemResolver>();
            _rescanSet = new HashSet<IObjectBase>();
            _guard = new object();
            // The first target comes from the service locator; Setup can replace it later.
            _addressSpace = Services.GetInstance<IAddressSpace>();
            _logger = LogManager.GetCurrentClassLogger();
            _context = new DiagnosticsContext();
            // Wired once for the service's lifetime, so forwarding also happens while stopped if
            // the context raises these events then.
            _context.ProblemsDetected += OnProblemsDetected;
            _context.ProblemsResolved += OnProblemsResolved;
            _block_start = false;
        }

        /// <summary>
        /// Устанавливает новое адресное пространство в качестве целевого для диагностики
        /// </summary>
        /// <param name="addressSpace"></param>
        public void Setup(IAddressSpace addressSpace)
        {
            // Subscribe and Unsubscribe act on whichever address space this field holds when they
            // run.
            _addressSpace = addressSpace;
        }

        public void AddScanner(IProblemScanner scanner)
        {
            lock (_guard)
                _scanners.Add(scanner);
        }

        public void AddResolver(IProblemResolver resolver)
        {
            lock (_guard)
                _resolvers.Add(resolver);
        }

        /// <summary>
        /// Does nothing while stopped; errors from the upward walk are logged, not thrown to the
        /// caller.
        /// </summary>
        public void ForceScan(IObjectBase @object)
        {
            lock (_guard)
            {
                if (IsStopped())
                    return;
            }
            // The walk runs outside the lock, as in RescanThreadProc: it loads links under the address space's lock,
            // and the scan loop, loading links under that lock, raises LinkCreated, whose handler takes this one.
            try
            {
                PushRescanWithParents(@object);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, string.Format("Сбой при форсировании сканирования {0}", @object.Name));
            }
        }

        /// <summary>
        /// Asks every resolver in registration order, skips those that return null and returns an
        /// empty list when none apply; the lock is held during the resolver calls.
        /// </summary>
        public IEnumerable<Fix> FixesFor(Problem problem)
        {
            List<Fix> fixes = new List<Fix>();
            lock (_guard)
            {
                foreach (var resolver in _resolvers)
                {
                    var f = resolver.FixesFor(problem);
                    if (f != null)
                        fixes.AddRange(f);
                }
            }
            return fixes;
        }

        public void UnlockStart()
        {
            _block_start = false;
        }
        public bool BlockedStart()
        {
            return _block_start;
        }

        public void Start(bool oneCheck = false)
        {
            // Run is called on every Start, even when the start is then refused because a task
            // exists or the start is blocked.
            Run();
            lock (_guard)
            {
                if (_scanningTask != null)
                {
                    return;
                }
                if (_block_start)
                {
                    return;
                }
                _logger.Info("Запуск сервиса диагностики конфигурации...");
                    _state = DiagnosticState.Started;
                _scanningTask = Task.Factory.StartNew(() => ScanLoop(oneCheck), GetCancellationToken());
            }
        }

        /// <summary>
        /// Sets the block flag before taking the lock; when already stopped it returns without
        /// cleaning problems or raising Stopped.
        /// </summary>
        public void Stop(bool block_start = false)
        {
            _block_start = block_start;
            lock (_guard)
            {
                if (IsStopped())
                    return;

                _logger.Info("Остановка сервиса диагностики конфигурации...");

                Unsubscribe();
                _context.HasChangesEvent.Set(); // прерывает вайт для флага с таймаутом
                // Waits at most 500 ms; a timeout, a cancelled token or a faulted task is ignored,
                // and the reference is cleared anyway.
                try { _scanningTask.Wait(500, GetCancellationToken()); } catch (Exception) { }
                _scanningTask = null;
            }
            // Cleanup and the Stopped event run outside the lock.
            _context.CleanProblems();
            if (Stopped != null)
                Stopped.Invoke(this, null);
        }

        public bool IsStopped()
        {
            return _scanningTask == null;
        }

        private void OnProblemsResolved(object sender, ResolvedProblemsEventArgs e)
        {
            if (ProblemsResolved != null)
                e.Raise(this, ref ProblemsResolved);
        }

        private void OnProblemsDetected(object sender, NewProblemsEventArgs e)
        {
            if (ProblemsDetected != null)
                e.Raise(this, ref ProblemsDetected);
        }

        /// <summary>
        /// Рабочий цикл диагностики
        /// </summary>
        /// <param name="oneCheck">Единоразовая проверка выбранного объекта</param>
        private void ScanLoop(bool oneCheck)
        {
            if (System.Threading.Thread.CurrentThread.Name == null)
                System.Threading.Thread.CurrentThread.Name = "DiagnosticsService";  //  для отладки

            // A one-time check does not subscribe, so changes made during it queue no rescans.
            if (!oneCheck) Subscribe();

            _block_start = true;

            // Roots are queued before the first stop check, so the loop starts with a full pass
            // over every hierarchy.
            foreach (var root in _addressSpace.Roots)
            {
                _context.Push(root); // из каждого корня перечисляются иерархии
            }

            try
            {
                while (!IsStopRequestedNotify())
                {
                    IObjectBase @object;
                    do
                    {
                        if (IsStopRequestedNotify())
                            return;
                        @object = _context.Pop();
                        if (@object != null)
                        {
                            // A failed scan is not queued again within the same drain: the object
                            // stays unscanned, so it is scanned again when a change or its parent's
                            // scan queues it.
                            ScanObject(@object, GetCancellationToken());
                            PushChildren(@object);
                        }
                    } while (@object != null);
                    if (oneCheck)
                    {
                        break;
                    }

                    // Waits with no timeout; Stop sets this event so that the loop reaches its
                    // stop check.
                    _context.HasChangesEvent.WaitOne();
                }
            }
            finally
            {
                // On a stop request, Stop unsubscribes, cleans problems and raises Stopped; if the
                // task reference is already null, Stop returns at its IsStopped check.
                if (IsStopRequestedNotify())
                    Stop(); // возможно, по причине исключительной ситуации в обработке итерируемых объектов
            }
            // Raised when the loop ends through its own stop check or the oneCheck break, not
            // after the early return or an exception.
            if (Completed != null)
                Completed.Invoke(this, null);

            _state = DiagnosticState.None;
        }

        /// <summary>
        /// Ставит в конец очереди сканирования все дочерние элементы одного объекта
        /// </summary>
        /// <param name="object"></param>
        private void PushChildren(IObjectBase @object)
        {
            try
            {
                // The links are copied first, so the collection can change while children are
                // pushed; an exception skips the remaining children of this object.
                foreach (var child in @object.Links.ToList().Select(l => l.To))
                    _context.Push(child);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Сбой при перечислении потомков");
            }
        }

        /// <summary>
        /// Запускает сканирование указанного AS объекта
        /// </summary>
        /// <param name="object"></param>
        /// <param name="cancellationToken"> Остановка сканера по требованию</param>
        private bool ScanObject(IObjectBase @object, CancellationToken cancellationToken)
        {
            // сканируем объект всеми известными сканерами (для разных контроллеров свой состав 
            bool complete = true;
            List<Problem> problems = null;
            foreach (var scanner in _scanners)
            {
                try
                {
                    if (IsStopRequestedNotify())
                    {
                        // Stopping part way through returns without marking the object scanned or
                        // storing any problems.
                        return complete;
                    }

                    var scannerProblems = scanner.DetectProblems(@object, cancellationToken);

                    // Advances the base progress once for each scanner call that did not throw.
                    NextStage();
                    if (scannerProblems == null)
                    {
                        continue;
                    }

                    if (problems == null)
                        problems = new List<Problem>();

                    problems.AddRange(scannerProblems);
                }
                catch (Exception ex)
                {
                    complete = false;
                    _logger.Warn(ex, string.Format("Сбой при вызове сканера для объекта {0}, id={1}", @object.Name, @object.Id));
                }
            }
            // Any scanner exception leaves the object unscanned; its problems from the other
            // scanners are still stored.
            if (complete)
                _context.MarkAsScanned(@object);

            // Problems stays null when no scanner returned a list, and that null is passed on as
            // the object's problem set.
            _context.SetProblems(@object, problems);
            return complete;
        }

        private void Subscribe()
        {
            // Changes reach the rescan path only through these four handlers.
            _addressSpace.LinkCreated += OnLinkCreated;
            _addressSpace.LinkRemoved += OnLinkRemoved;
            _addressSpace.ObjectRemoved += OnObjectRemoved;
            _addressSpace.PropertyChanged += OnPropertyChanged;
        }

        private void Unsubscribe()
        {
            _addressSpace.LinkCreated -= OnLinkCreated;
            _addressSpace.LinkRemoved -= OnLinkRemoved;
            _addressSpace.ObjectRemoved -= OnObjectRemoved;
            _addressSpace.PropertyChanged -= OnPropertyChanged;
        }

        private void OnPropertyChanged(object sender, PropertyBaseChangedEventArg e)
        {
            lock (_guard)
            {
                if (IsStopped())
                    return;

                // The owner of the changed property is rescanned.
                _rescanSet.Add(e.Property.Owner);
                StartRescanThread();
            }
        }

        /// <summary>
        /// Each parent gets its own copy of the processed set, so a cycle stops on the path that
        /// closes it, but an ancestor reached by two paths is pushed once per path: with A linking
        /// to B and C, and B and C both linking to D, a start at D pushes D, B, A, C and A again.
        /// </summary>
        private void PushRescanWithParents(IObjectBase obj, HashSet<IObjectBase> processed = null)
        {
            if (obj == null)
                return;

            if (processed == null)
                processed = new HashSet<IObjectBase>();

            if (processed.Contains(obj))
                return;

            _context.PushRescan(obj);
            processed.Add(obj);

            if (!obj.IncomingLinks.IsNullOrEmpty())
            {
                foreach (var parent in obj.IncomingLinks.ToList().Select(l => l.From)) // если объект - есть от кого-то потомок, то обратно вверх по документу
                {
                    PushRescanWithParents(parent, new HashSet<IObjectBase>(processed.ToArray()));
                }
            }
        }

        private void OnLinkRemoved(object sender, LinkBaseRemovedEventArg e)
        {
            lock (_guard)
            {
                if (IsStopped())
                    return;

                // The source of the removed link is rescanned, since its children changed.
                _rescanSet.Add(e.Link.From);
                StartRescanThread();
            }
        }

        private void OnObjectRemoved(object sender, ObjectBaseRemovedEventArg e)
        {
            lock (_guard)
            {
                if (IsStopped())
                    return;
            }
            // Clears the problems of the removed object directly, outside the lock, and queues no
            // rescan.
            _context.SetProblems(e.Object, null);
        }

        private void OnLinkCreated(object sender, LinkBaseCreatedEventArg e)
        {
            lock (_guard)
            {
                if (IsStopped())
                    return;

                // The target of the new link is rescanned, together with all its ancestors.
                _rescanSet.Add(e.Link.To);
                StartRescanThread();
            }
        }
        /// <summary>
        /// Рестарт потока только для нужд вызывающего метода. Без участия главного потока
        /// </summary>
        private void StartRescanThread()
        {
            lock (_guard)
            {
                // Callers already hold _guard, so this check and the flag change cannot interleave
                // with RescanThreadProc's empty check.
                if (_rescanThreadRunning)
                    return;
                _rescanThreadRunning = true;
                Task.Factory.StartNew(RescanThreadProc);
            }
        }

        /// <summary>
        /// Процедура потока для нужд вызывающего метода
        /// </summary>
        private void RescanThreadProc()
        {
            IObjectBase obj = null;
            while (true)
            {
                // The empty check and the flag reset share one lock, so an object added after the
                // task decides to exit starts a new task rather than being missed.
                lock (_guard)
                {
                    if (_rescanSet.Count == 0)
                    {
                        _rescanThreadRunning = false;
                        break;
                    }
                    obj = _rescanSet.First();
                    _rescanSet.Remove(obj);
                }
                // A null entry is taken out of the set and skipped.
                if (obj != null)
                {
                    try
                    {
                        PushRescanWithParents(obj);
                    }
                    catch (Exception ex)
                    {
                        LogManager.GetCurrentClassLogger().Warn(ex, "Сбой при постановке итерировании объектов для сканирования: ");
                        // если ошибка - возвращаем данный объект в множество, чтобы он инициализировался в новой итерации работы потока
                        lock (_guard)
                        {
                            // The object is put back and the task ends; it is picked up again only
                            // when another change event starts a new task.
                            _rescanSet.Add(obj);
                            _rescanThreadRunning = false;
                        }
                        return;
                    }
                }
            }
        }
    }
}
