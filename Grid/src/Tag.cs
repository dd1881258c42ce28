/*
 * Holds a tag's identifier, name and description, assigned only in the constructor and read
 * through getters. ObjectDefinition and PropertyDefinition key their tag dictionaries by this ID.
 */
namespace Grid
{
    public class Tag:ITag
    {
        private TagID FID;
        private string FName;
        private string FDescription;

        public Tag(TagID id, string name, string description)
        {
            FID = id;
            FName = name;
            FDescription = description;
        }

        public TagID ID
        {
            get
            {
                return FID;
            }
        }
        public string Name
        {
            get
            {
                return FName;
            }
        }
        public string Description
        {
            get
            {
                return FDescription;
            }
        }
    }
}
