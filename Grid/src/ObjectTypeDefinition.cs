/*
 * Holds an object type's enum value together with its display name and an image file name. The
 * fields are assigned only in the constructor and exposed read-only.
 */
using System;

namespace Grid
{
    public class ObjectTypeDefinition
    {
        private ObjectType FType;
        private string FName;
        /// <summary>
        /// Stored as given; nothing checks that the string is non-empty or that such a file exists.
        /// </summary>
        private string FImageFile;

        public ObjectType Type
        {
            get
            {
                return FType;
            }
        }
        public string Name
        {
            get
            {
                return FName;
            }
        }
        public string ImageFile
        {
            get
            {
                return FImageFile;
            }
        }

        public ObjectTypeDefinition(ObjectType type, string name, string imageFile)
        {
            FType = type;
            FName = name;
            FImageFile = imageFile;
        }
    }
}
