/*
 * Plain attribute data; AttributeId is int? and may be null, while AttributeIndex defaults to
 * zero.
 */
using System;

namespace CydaNia.VELNENORServer.Types
{
    public class Attribute
    {
       public int AttributeIndex;
       public int? AttributeId;
       public string AttributeName;
       public string AttributeValue;
       public string AttributeIdSubstitutionValue;
    }
}
