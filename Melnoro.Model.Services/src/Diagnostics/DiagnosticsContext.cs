#region using

using Melnoro.Function.KP;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Grid;

using Melnoro.Logic.KP;
using Melnoro.Model.KP;
using Melnoro.Model.Services.Diagnostics.Scanners;

using Thread.Utils;

#endregion

namespace Melnoro.Model.Services.Diagnostics
{
    /// <summary>
    /// Thread-shared state for diagnostics: a de-duplicated scan queue, the set of already-scanned
    /// objects, and the last known problems of each object. All of it is guarded by _guard.
    /// </summary>
    class DiagnosticsContext
    {
        private readonly object _guard;
        private readonly Queue<IObjectBase> _scanQueue;
        private readonly HashSet<IObjectBase> _scannedObjects;
        private readonly HashSet<IObjectBase> _inScanQueue;

        readonly Dictionary<IObjectBase, List<Problem>> _objectProblemMap;

        /// <summary>
        /// Signalled on every successful Push. It is an AutoResetEvent, so several pushes before a
        /// wait wake a single waiter only once.
        /// </summary>
        public AutoResetEvent HasChangesEvent;

        public event EventHandler<NewProblemsEventArgs> ProblemsDetected;
        public event EventHandler<ResolvedProblemsEventArgs> ProblemsResolved;

        /// <summary>
        /// The handler is copied to a local first so that an unsubscribe between the null check and
        /// the call cannot cause a null invocation.
        /// </summary>
        private void RaiseProblemDetected(List<Problem> problems)
        {
            var handler = ProblemsDetected;
            if (handler != null)
            {
                var args = new NewProblemsEventArgs(problems);
                handler(this, args);
            }
        }

        /// <summary>
        /// Вызывается из class DiagnosticsContext установке новых проблем для объекта? если проблемы для него
        /// уже были установлены и они были разрешены.
        /// </summary>
        private void RaiseProblemsResolved(List<Problem> problems)
        {
            var handler = ProblemsResolved;
            if (handler != null)
            {
                var args = new ResolvedProblemsEventArgs(problems);
                handler(this, args);
            }
        }

        public DiagnosticsContext()
        {
            HasChangesEvent = new AutoResetEvent(false);
            
            _guard = new object();
            
            _scanQueue = new Queue<IObjectBase>();
            _scannedObjects = new HashSet<IObjectBase>();
            _inScanQueue = new HashSet<IObjectBase>();
            
            _objectProblemMap = new Dictionary<IObjectBase, List<Problem>>();
        }

        /// <summary>
        /// Replaces the stored problems for the object and raises resolved, then new, events for
        /// the difference. A null list clears the object's entry and resolves all of its previous
        /// problems. Events are raised outside the lock.
        /// </summary>
        public void SetProblems(IObjectBase @object, List<Problem> allProblems)
        {
            if (allProblems != null)
            {
                // The list is copied so that later changes by the caller do not alter the stored
                // list.
                allProblems = allProblems.ToList();
            }

            List<Problem> resolvedProblems = null;
            List<Problem> newProblems = null;

            lock (_guard)
            {
                List<Problem> problems;
                if (_objectProblemMap.TryGetValue(@object, out problems))
                {
                    //Полученные проблемы, за исключением наруженных ранее
                    if (allProblems == null)
                        newProblems = null;
                    else
                        newProblems = allProblems.Except(problems).ToList();

                    //Все ранее обнаруженные проблемы за исключением полученных.
                    if (allProblems == null)
                        resolvedProblems = problems;
                    else
                        resolvedProblems = problems.Except(allProblems).ToList();
                    if (allProblems == null)
                    {
                        _objectProblemMap.Remove(@object);
                    }
                    else
                    {
                        _objectProblemMap[@object] = allProblems;
                    }
                }
                else
                {
                    //Проблемы, обнаруженные впервые.
                    if (allProblems != null)
                    {
                        _objectProblemMap[@object] = allProblems;
                        newProblems = allProblems;
                    }
                }
            }

            //Удаление проблем, разрешенных ранее
            if (resolvedProblems != null && resolvedProblems.Any())
            {
                RaiseProblemsResolved(resolvedProblems);
            }

            //Обнаружение новых проблем
            if (newProblems != null && newProblems.Any())
            {
                RaiseProblemDetected(newProblems);
            }

        }

        /// <summary>
        /// Сохраняем сканируемый объект.
        /// </summary>
        public void MarkAsScanned(IObjectBase @object)
        {
            lock (_guard)
            {
                _scannedObjects.Add(@object);
            }
        }

        /// <summary>
        /// Получение следующего сканируемого объекта из очереди
        /// </summary>
        public IObjectBase Pop()
        {
            lock (_guard)
            {
                if (_scanQueue.Count == 0)
                {
                    return null;
                }

                var @object = _scanQueue.Dequeue();
                _inScanQueue.Remove(@object);

                return @object;
            }
        }

        /// <summary>
        /// Добавляем в очередь сканирования новый сканируемый объект
        /// </summary>
        public void Push(IObjectBase @object)
        {
            // An object already scanned or already queued is ignored, so every object appears in
            // the queue at most once.
            lock (_guard)
            {
                if (_scannedObjects.Contains(@object))
                {
                    return;
                }

                if (_inScanQueue.Contains(@object))
                {
                    return;
                }

                _scanQueue.Enqueue(@object);
                _inScanQueue.Add(@object);

                HasChangesEvent.Set();
            }
        }

        /// <summary>
        /// Добавляем в очередь сканирования сканируемый объект
        /// </summary>
        public void PushRescan(IObjectBase @object)
        {
            // The lock is re-entered by Push on the same thread; Monitor allows this.
            lock (_guard)
            {
                // The scanned mark is removed first so that Push does not reject the object.
                _scannedObjects.Remove(@object);
                Push(@object);
            }
        }

        /// <summary>
        /// Resolves every known problem and forgets the scanned set, so every object can be pushed
        /// again. The queue itself is left as it is. The event is raised even when the list is
        /// empty.
        /// </summary>
        internal void CleanProblems()
        {
            List<Problem> resolvedProblems = new List<Problem>();
            lock (_guard)
            {
                foreach (List<Problem> problems in _objectProblemMap.Values)
                {
                    resolvedProblems.AddRange(problems);
                }
                _objectProblemMap.Clear();
                _scannedObjects.Clear();
            }
            RaiseProblemsResolved(resolvedProblems);
        }
    }

    public class Fix
    {
        /// <summary>
        /// Сюда передается имя резольвера модели.
        /// </summary>
        public readonly string Title;

        /// <summary>
        /// Here is link to resolver's method to negotiate problem. 
        /// </summary>
        public readonly Func<Problem, bool> Handler;

        /// <summary>
        /// A fix with no handler; Execute on it does nothing.
        /// </summary>
        public static readonly Fix Stub;

        static Fix()
        {
            Stub = new Fix(String.Empty, null);
        }

        public Fix(string title, Func<Problem, bool> handler)
        {
            Title = title;
            Handler = handler;
        }

        /// <summary>
        /// The boolean result of the handler is discarded.
        /// </summary>
        public void Execute(Problem problem)
        {
            if (Handler == null)
            {
                return;
            }

            Handler.Invoke(problem);
        }
    }

    /// <summary>
    /// A problem tied to a numeric limit. It needs a linked object and accepts only the problem
    /// types listed in CheckProblemType.
    /// </summary>
    public class LimitProblem : Problem
    {
        public readonly double Limit;

        public LimitProblem(IProblemScanner scanner, 
            IObjectBase controller, 
            Severity severity,
            ProblemType problemType, 
            IObjectBase affectedObject, 
            IObjectBase linkedObject, 
            double limit = 0) 
            : base(scanner, controller, severity, problemType, affectedObject, linkedObject, null, null)
        {
            // The check runs after the base constructor, so the base has already been built with a
            // null value by the time this throws.
            if (linkedObject == null)
            {
                throw new ArgumentNullException("linkedObject");
            }

            CheckProblemType(problemType);

            Limit = limit;
        }

        private void CheckProblemType(ProblemType problemType)
        {
            switch (problemType)
            {
                case ProblemType.ExceededTheNumberOfDevices:
                case ProblemType.ExceededTheNumberOfSubBlock:
                case ProblemType.ExceededTheNumberDevicesOfType:
                case ProblemType.IncompatibleDevicesInInterfaces:
                case ProblemType.TheChannelShouldBeOnlyOneCommunicationCenter:
                case ProblemType.TheChannelShouldBeOnlyOneTypeDevice:
                case ProblemType.ExceededTheNumberPollingPeriod:
                    break;
                default:
                    throw new ArgumentException(String.Format("Недопустимое значение сути проблемы: {0}", problemType));
            }
        }
    }

    public class ResolvedProblemsEventArgs : EventArgs
    {
        public readonly IEnumerable<Problem> Problems;
        public ResolvedProblemsEventArgs(IEnumerable<Problem> problems)
        {
            Problems = problems;
        }
    }

    public class NewProblemsEventArgs : EventArgs
    {
        public readonly IEnumerable<Problem> Problems;
        public NewProblemsEventArgs(IEnumerable<Problem> problems)
        {
            Problems = problems;
        }
    }
}
