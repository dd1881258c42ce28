/*
 * Gives each model property a problem count and builds properties through a factory. Increments
 * and decrements go through a private setter. On every change it notifies ProblemsCount and raises
 * ProblemsCountChanged, and it notifies HaveProblems only when the count leaves or reaches zero.
 */
using System;
using Grid;
using Thread.Utils;


namespace Melnoro.Model.KP
{ 
    


    public class MelnoroProperty : Property 
    {
        public MelnoroProperty(ISynchronizable sync, int id, int handle, IPropertyDefinition definition, Source source = Source.Server)
            :base(sync, id, handle, definition, source)
        {
            
        }

        #region Private fields
        
        private int _problemsCount;

        #endregion

        #region Public methods

        public void IncProblemsCount()
        {
            int val = ProblemsCount;
            ++val;
            ProblemsCount = val;
        }

        public void DecProblemsCount()
        {
            // A decrement at or below zero does nothing, which keeps the count non-negative.
            if(ProblemsCount <= 0)
                return;
            int val = ProblemsCount;
            val--;
            ProblemsCount = val;
        }

        #endregion

        #region INodeProblemStatus Members

        public virtual bool HaveProblems
        { 
            get { return (_problemsCount > 0); } 
        }

        public virtual int ProblemsCount
        {
            get { return _problemsCount; }
            private set
            {
                if(_problemsCount == value)
                    return;

                int oldValuseProblemsCount = _problemsCount;
                _problemsCount = value;
                // HaveProblems is derived from the count, so it is notified only on a transition
                // between zero and non-zero: 0 to 1 and 1 to 0 notify it, but 1 to 2 does not.
                if(oldValuseProblemsCount == 0)
                {
                    ChangeNotify("HaveProblems");
                }
                else if(_problemsCount == 0)
                {
                    ChangeNotify("HaveProblems");
                }
                ChangeNotify("ProblemsCount");
                if(ProblemsCountChanged != null)
                    EventArgs.Empty.Raise(this, ref ProblemsCountChanged);
            }
        }
        public event EventHandler ProblemsCountChanged;

        #endregion
    }

    public class MelnoroPropertyFactory : IPropertyFactory
    {
        private const TagID CalculatedAddressTag = TagID.MelnoroCalculatedAdrIEC;

        /// <summary>
        /// One lock instance is shared by every property this factory creates.
        /// </summary>
        private readonly ISynchronizable _sync = new SlimSync();

        public IPropertyBase CreateInstance(IPropertyDefinition definition, Source source)
        {
            MelnoroProperty result;
            // Definitions carrying the calculated-address tag get a CalculatedAddressProperty; all
            // others get a plain MelnoroProperty.
            if(definition.CheckTag(CalculatedAddressTag))
                result = new CalculatedAddressProperty(_sync, PropertyIdGenerator.GetId(), PropertyIdGenerator.GetHandle(), definition, source);
            else
                result = new MelnoroProperty(_sync, PropertyIdGenerator.GetId(), PropertyIdGenerator.GetHandle(), definition, source);
            // Properties whose definition type is 0x0306 start with a freshly generated GUID
            // string, set through SetOnlyValue.
            if((int)definition.Type == 0x0306)
                result.SetOnlyValue(Guid.NewGuid().ToString());
            // Every new property starts with Good quality.
            result.Quality = Grid.Quality.Good;
            return result;
        }
    }
}
