/*
 * Serializable pair of an integer id and a text label, both fixed once built.
 */
namespace Grid
{
	#region Using Directives

	using System;
	using System.Runtime.Serialization;

	#endregion

    [Serializable]
    [DataContract]
    public class ObjectLabel
	{
        [DataMember]
		private readonly int _id;

        [DataMember]
        private readonly string _label;

        /// <summary>
        /// The parameterless constructor leaves the id at 0 and the label null.
        /// </summary>
        public ObjectLabel()
        { }

		public ObjectLabel(int id, string label)
		{
			_id = id;
			_label = label;
		}

		public int Id
		{
			get { return _id; }
		}

		public string Label
		{
			get { return _label; }
		}
	}
}
