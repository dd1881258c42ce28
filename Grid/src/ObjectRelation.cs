using System;


namespace Grid
{
    /// <summary>
    /// A relation from FirstObject to Object with count and numbering limits. Values are stored
    /// unchecked, so requiredCount may exceed maxCount.
    /// </summary>
    public class ObjectRelation:IObjectRelation
    {
        private IObjectDefinition FFirstObject;
        private IObjectDefinition FObject;
        private Relation FType;
        private int FRequiredCount;
        private int FMaxCount;
        private int FID;

        private int FMinNumber;
        private int FMaxNumber;
        private int FMinSkipNumber;
        private int FMaxSkipNumber;
        private int FDefaultNumber;
        private int FGroupID;
        private bool FForOPC;

        public override string ToString()
	    {
            // Both ends must be non-null. For example, objects 3 "A" and 7 "B" print as "[3] A -
            // [7] B".
            return "[" + FFirstObject.ID + "] " + FFirstObject.Name + " - [" + FObject.ID + "] " + FObject.Name;
	    }

        public int ID
        {
            get
            {
                return FID;
            }
        }
        public IObjectDefinition FirstObject
        {
            get { return FFirstObject; }
        }

        public IObjectDefinition Object
        {
            get { return FObject; }
        }

        public Relation Type
        {
            get { return FType; }
        }
        /// <summary>
        /// Кол-во объектов, чтобы удовлетворить общему требованию
        /// </summary>
        public int RequiredCount
        {
            get { return FRequiredCount; }
        }
        /// <summary>
        /// Минимальное кол-во объектов, которые даже нельзя рассматривать
        /// </summary>
        public int LimitCount
        {
            // Returns the value passed to the constructor as maxCount.
            get { return FMaxCount; }
        }

        public int MinNumber
        {
            get { return FMinNumber; }
        }

        public int MaxNumber
        {
            get { return FMaxNumber; }
        }

        public int MinSkipNumber
        {
            get { return FMinSkipNumber; }
        }

        public int MaxSkipNumber
        {
            get { return FMaxSkipNumber; }
        }

        public int DefaultNumber
        {
            get { return FDefaultNumber; }
        }
        /// <summary>
        /// Зависимый объект с домом или подстанцией нумеруется без использования нумератора.
        /// Такой объект определяется по группе в связи
        /// </summary>
        public bool NoNumberInName
        {
            // True for group IDs 20000 through 20100 inclusive. For example, 20050 is true, while
            // 19999 and 20101 are false.
            get { return FGroupID == 20000 || (FGroupID >= 20000 && FGroupID <= 20100); }
        }

        /// <summary>
        /// Группу можно использовать при различных манипуляциях в UI,
        /// например, для определения объектов в полилинии или вложенных полигонах
        /// </summary>
        public int GroupID
        {
            get { return FGroupID; }
        }
        public bool ForOPC
        {
            get { return FForOPC; }
        }
        /// <summary>
        /// Первый объект должен входить во второй.
        /// В подчиненных может быть сколько угодно.
        /// В батарее - много
        /// </summary>
        /// <param name="firstObject"></param>
        /// <param name="object"></param>
        /// <param name="requiredCount"></param>
        /// <param name="maxCount"></param>
        /// <param name="minNumber">min cleanzero</param>
        /// <param name="maxNumber">тоже cleanzero</param>
        /// <param name="minSkipNumber"></param>
        /// <param name="maxSkipNumber"></param>
        /// <param name="defaultNumber"></param>
        /// <param name="groupID"></param>
        /// <param name="forOPC"></param>
        public ObjectRelation(
            int id, 
            IObjectDefinition firstObject, 
            IObjectDefinition @object, 
            Relation type, 
            int requiredCount, //ALL REQ
            int maxCount,//ALL AVALAIBLE
            int minNumber,
            int maxNumber, 
            int minSkipNumber, 
            int maxSkipNumber, 
            int defaultNumber,
            int groupID,
            bool forOPC)
        {
            FID = id;
            FFirstObject = firstObject;
            FObject = @object;
            FType = type;
            FRequiredCount = requiredCount;
            FMaxCount = maxCount;
            
            FMinNumber = minNumber;
            FMaxNumber = maxNumber;
            FMinSkipNumber = minSkipNumber;
            FMaxSkipNumber = maxSkipNumber;
            FDefaultNumber = defaultNumber;
            FGroupID = groupID;
            // Child relations always get ForOPC false, whatever forOPC was passed.
            FForOPC = ((type != Relation.Child) && (forOPC));
            
        }
    }
}
