/*
 * Describes one diagnostic finding raised by an IProblemScanner against a controller object,
 * optionally pinned to an affected object, a second linked object and a property. Instances are
 * immutable: every constructor funnels into the full one, which rejects a null scanner, controller
 * or affected object. Equality and hashing treat the affected and linked objects as an unordered
 * pair and ignore Scanner and TextMessage, so otherwise identical findings from different scanners
 * or with different text compare equal.
 */
using System;
using Grid;

namespace Melnoro.Model.Services.Diagnostics
{
    public class Problem : IEquatable<Problem>
    {
        public readonly IProblemScanner Scanner;
        public readonly IObjectBase Controller;
        public readonly IObjectBase AffectedObject;
        public readonly IObjectBase LinkedObject;
        public readonly PropertyType? AffectedProperty;
        public readonly ProblemType Type;
        public readonly Severity Severity;
        public readonly string TextMessage;        //  отправленное сообщение

        /// <summary>
        /// Controller-only finding: the controller doubles as the affected object, and among the
        /// shorter overloads only this one carries a TextMessage.
        /// </summary>
        public Problem(IProblemScanner scanner, IObjectBase controller, Severity severity, ProblemType problemType, string textMessage)
            : this(scanner, controller, severity, problemType, controller, null, null, textMessage)
        {
        }

        public Problem(IProblemScanner scanner, IObjectBase controller, Severity severity, ProblemType problemType, IObjectBase affectedObject)
            : this(scanner, controller, severity, problemType, affectedObject, null, null)
        {
        }

        public Problem(IProblemScanner scanner, IObjectBase controller, Severity severity, ProblemType problemType, IObjectBase affectedObject, IObjectBase linkedObject)
            : this(scanner, controller, severity, problemType, affectedObject, linkedObject, null)
        {
        }

        public Problem(IProblemScanner scanner, IObjectBase controller, Severity severity, ProblemType problemType, IObjectBase affectedObject, PropertyType affectedProperty)
            : this(scanner, controller, severity, problemType, affectedObject, null, affectedProperty)
        {
        }

        /// <summary>
        /// Linked object and property may be null, but the checks below make Controller and
        /// AffectedObject non-null for every instance, which lets GetHashCode call
        /// Controller.GetHashCode without a guard.
        /// </summary>
        public Problem(IProblemScanner scanner, IObjectBase controller, Severity severity, ProblemType problemType, IObjectBase affectedObject, IObjectBase linkedObject, PropertyType? affectedProperty, string textMessage = null)
        {
            if (scanner == null)
            {
                throw new ArgumentNullException("scanner");
            }
            if (controller == null)
            {
                throw new ArgumentNullException("controller");
            }
            if (affectedObject == null)
            {
                throw new ArgumentNullException("affectedObject");
            }

            Scanner = scanner;
            Controller = controller;
            AffectedObject = affectedObject;
            LinkedObject = linkedObject;
            AffectedProperty = affectedProperty;
            Type = problemType;
            Severity = severity;
            TextMessage = textMessage;
        }

        public override bool Equals(object obj)
        {
            return obj is Problem && Equals((Problem)obj);
        }

        public bool Equals(Problem y)
        {
            Problem x = this;
            // Affected and linked objects match in either order, compared with == (reference
            // comparison for these interface-typed fields): a problem on (A, B) equals one on (B,
            // A) when controller, property, severity and type also agree.
            var objectsEquals = ((x.AffectedObject == y.AffectedObject && x.LinkedObject == y.LinkedObject) ||
                                 (x.AffectedObject == y.LinkedObject && x.LinkedObject == y.AffectedObject));
            return x.Controller == y.Controller &&
                   objectsEquals &&
                   x.AffectedProperty == y.AffectedProperty &&
                   x.Severity == y.Severity &&
                   x.Type == y.Type;
        }

        public override int GetHashCode()
        {
            // XOR is order-independent, so swapping AffectedObject and LinkedObject yields the
            // same hash, keeping hashing consistent with the symmetric Equals; the fields Equals
            // ignores are left out here too.
            int hash = Controller.GetHashCode() ^ Type.GetHashCode() ^ Severity.GetHashCode();
            if (AffectedObject != null)
            {
                hash ^= AffectedObject.GetHashCode();
            }
            if (AffectedProperty != null)
            {
                hash ^= AffectedProperty.GetHashCode();
            }
            if (LinkedObject != null)
            {
                hash ^= LinkedObject.GetHashCode();
            }
            return hash;
        }
    }
}
