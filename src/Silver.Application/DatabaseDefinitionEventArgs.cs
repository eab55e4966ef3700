/*
 * Carries five descriptive strings about one database object, such as its name, type and file
 * name, as event data. Every field starts as an empty string, and the constructor overwrites all
 * five with its arguments, null included.
 */
using System;
using Silver.BusinessEntities;
using Silver.Core;

namespace Silver.Application
{
    public class DatabaseDefinitionEventArgs : EventArgs
    {
        public string Identifier = "";
        public string ObjectName = "";
        public string ObjectType = "";
        public string ObjectTypeDescription = "";
        public string ObjectFileName = "";
        public DatabaseDefinitionEventArgs(string identifier, string objectName, string objectType, string objectTypeDescription, string objectFileName)
        {
            Identifier = identifier;
            ObjectName = objectName;
            ObjectType = objectType;
            ObjectTypeDescription = objectTypeDescription;
            ObjectFileName = objectFileName;
        }
    }
}
