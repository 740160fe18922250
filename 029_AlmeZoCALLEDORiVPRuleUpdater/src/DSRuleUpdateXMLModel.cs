using System;
using System.Xml.Serialization;

// The XML model of a decrypted rule update (DSRU.temp), written from its caller Program.cs with the
// members it reads (the xsd-generated original is not in the source tree). Shape:
// <DSRuleUpdate>
//   <ConnectionTypes><ConnectionType TBUID= Name= Tags= /></ConnectionTypes>
//   <Vulnerabilities><Vulnerability TBUID= DateReported="ms since 1970" Type= Severity= CVSS="7.5" VulnerabilityTitle=
//       DescriptionExternal= Solution= Filters="pf TBUID,pf TBUID">
//     <VulnerabilityLinks><VulnerabilityLink Type="0 CVE|1 Bugtraq|2 MS_BULLETIN" ID= Url= Description= /></VulnerabilityLinks>
//   </Vulnerability></Vulnerabilities>
//   <PayloadFilter2s><PayloadFilter2 TBUID= Version= Identifier= Name= Description= Type= Priority= ConnectionTypeTBUID=
//       GDL= Severity= Issued="ms since 1970 or empty" Mode= AssignByDefault= RequiresConfiguration= RequiresTBUIDs= Flags= Tags= /></PayloadFilter2s>
//   <PayloadFilter2Metadatas><PayloadFilter2Metadata TBUID= PayloadFilter2TBUID= Name= Value= /></PayloadFilter2Metadatas>
// </DSRuleUpdate>
namespace AlmeZo.CALLEDOR.iVP.RuleUpdater.DSRuleUpdateXMLModel
{
    [XmlRoot("DSRuleUpdate")]
    public class DSRuleUpdate
    {
        [XmlArrayItem("ConnectionType")] public ConnectionTypeXMLModel[] ConnectionTypes;
        [XmlArrayItem("Vulnerability")] public VulnerabilityXMLModel[] Vulnerabilities;
        [XmlArrayItem("PayloadFilter2")] public PayloadFilter2XMLModel[] PayloadFilter2s;
        [XmlArrayItem("PayloadFilter2Metadata")] public PayloadFilter2MetadataXMLModel[] PayloadFilter2Metadatas;
    }

    public class ConnectionTypeXMLModel
    {
        [XmlAttribute] public String TBUID, Name, Tags;
    }

    public class VulnerabilityXMLModel
    {
        [XmlAttribute] public String TBUID, DescriptionExternal, Solution, CVSS, VulnerabilityTitle, Filters;
        [XmlAttribute] public long DateReported;
        [XmlAttribute] public int Type, Severity;
        [XmlArrayItem("VulnerabilityLink")] public VulnerabilityLinkXMLModel[] VulnerabilityLinks;
    }

    public class VulnerabilityLinkXMLModel
    {
        [XmlAttribute] public int Type;
        [XmlAttribute] public String ID, Url, Description;
    }

    public class PayloadFilter2XMLModel
    {
        [XmlAttribute] public String TBUID, Version, Identifier, Name, Description, ConnectionTypeTBUID, GDL, Issued, RequiresTBUIDs, Flags, Tags;
        [XmlAttribute] public int Type, Priority, Severity, Mode;
        [XmlAttribute] public bool AssignByDefault, RequiresConfiguration;
    }

    public class PayloadFilter2MetadataXMLModel
    {
        [XmlAttribute] public String TBUID, PayloadFilter2TBUID, Name, Value;
    }

    /// <summary>The link types of VulnerabilityLink/@Type (numbered in order, as xsd.exe numbers an enumeration).</summary>
    public enum DSRuleUpdateVulnerabilityLinkType { CVE, Bugtraq, MS_BULLETIN }

    /// <summary>The recommendation mode a filter from the package starts with.</summary>
    public enum DSRuleUpdatePayloadFilter2RecommendationsMode { NEVER }
}
