
/*
 * Rewrites a query document in place, sorting each where-clause criterion in one of two ways.
 * Parameter criteria are expanded into named parameters on the document. All other criteria are
 * kept and also sorted into a required or a custom brace, each matched with AND. Each
 * transformation starts by rebuilding the required-filter list from the UI metadata for the
 * document's view, and that list lives in a field, so one instance should not transform two
 * documents at once. A Machine_Wizard criterion sets the document's reference key, which then
 * becomes the value of that criterion's parameters.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    #region using

    using System.Collections.Generic;

	using log4net;


    #endregion
    public class QueryDocTransformer
    {
        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(QueryDocTransformer));
        private UIMetaQuery m_uiMeta;
        /// <summary>
        /// Required filter names for the view of the document being transformed; filled by
        /// getRequiredFilter and read by isInRequiredBrace.
        /// </summary>
        private List<string> m_requiredFilter;

        public QueryDocTransformer(UIMetaQuery uiMeta)
        {
            m_uiMeta = uiMeta;
        }

        /// <summary>
        /// Builds the list from the view's required filter names. It then appends the entity key
        /// and the time key when each is non-empty and not already present, so no key is listed
        /// twice.
        /// </summary>
        private void getRequiredFilter(string viewId)
        {
            m_uiMeta.GetAllRequiredFilterNames(viewId, out m_requiredFilter);
            string entityKey = m_uiMeta.GetEntityKeyByViewID(viewId);
            var timeKey = m_uiMeta.GetTimeKeyByViewID(viewId);
            if (entityKey != string.Empty && !m_requiredFilter.Contains(entityKey))
            {
                m_requiredFilter.Add(entityKey);
            }
            if (timeKey != string.Empty && !m_requiredFilter.Contains(timeKey))
            {
                m_requiredFilter.Add(timeKey);
            }
        }
        public QueryDocWrapper GetTransformedDoc(QueryDocWrapper doc)
        {
           // Uses the document's own reference key as the subscription key, so getReferenceKey
           // returns it unchanged when it is non-empty.
           return  GetTransformedDocWithSubscrition(doc, doc.ReferenceKey);
        }

        public QueryDocWrapper GetTransformedDocWithSubscrition(QueryDocWrapper doc,string subscriptionKey)
        {
            // Must run before the loop, since isInRequiredBrace reads the list built here.
            getRequiredFilter(doc.ViewID);
            CriteriaBrace requiredBrace = new CriteriaBrace();
            CriteriaBrace customBrace = new CriteriaBrace();
            List<Criterion> originalCriterionCollection = new List<Criterion>();
            for (int i = 0; i < doc.WhereClause.Count; i++)
            {
				// Get the criterion.
                Criterion crit = doc.WhereClause.CriterionCollection[i];

				// Case 1 : FixEntityScope
				if (FieldType.Machine_Wizard.ToString() == crit.FieldType)
				{
					// Set before the parameter case below, so the parameters of this same
					// criterion receive the key chosen here.
					doc.ReferenceKey = getReferenceKey(subscriptionKey, crit);
				}

				// Case 2 : Parameter Scope Time Range
				if (CriterionType.Parameter.ToString() ==  crit.CriterionType)
                {
                    foreach (Parameter param in getParameterByCriterion(crit, doc.ViewID))
                    {
                        // Case 1. Entity scope
                        if (FieldType.Machine_Wizard.ToString() == crit.FieldType)
                        {
                            param.Value = doc.ReferenceKey;
                        }
                        doc.AddParameter(param);
                    }

                }
                else
                {
                    //backup original criteria
                    originalCriterionCollection.Add(crit); 
                    
                    // Only criteria with no Guid whose field is a required filter go to the
                    // required brace. For example, a required field that carries a Guid lands in
                    // the custom brace.
                    if (string.IsNullOrEmpty(crit.Guid) && isInRequiredBrace(crit.FieldId))
                    {
                        requiredBrace.CriteriaList.Add(crit);
                    }
                    else
                    {
                        customBrace.CriteriaList.Add(crit);
                    }

                }
                
            }

            // Rebuilding from the backup drops the parameter criteria. The kept criteria now
            // appear both in the where clause and in one of the braces.
            doc.WhereClause.Clear();
            // remove the parameter criteria, keep all other criteria
            foreach (Criterion crit in originalCriterionCollection)
            {
                doc.WhereClause.Add(crit);
            }

            m_logger.DebugFormat("required CritBrace list count : {0}", requiredBrace.CriteriaList.Count);
            // An empty brace is not added, so BraceList gains zero, one or two entries.
            if (requiredBrace.CriteriaList.Count > 0)
            {
                requiredBrace.Match = CriteriaMatchCondition.AND;
                doc.BraceList.Add(requiredBrace);
                foreach (Criterion crit in requiredBrace.CriteriaList)
                {
                    m_logger.DebugFormat("Required criteria information : {0}", crit.DumpInformation());
                }
            }

            m_logger.DebugFormat("custom CritBrace list count : {0}", customBrace.CriteriaList.Count);
            if (customBrace.CriteriaList.Count > 0)
            {
                customBrace.Match = CriteriaMatchCondition.AND;
                doc.BraceList.Add(customBrace);
                foreach (Criterion crit in customBrace.CriteriaList)
                {
                    m_logger.DebugFormat("Custom criteria information : {0}", crit.DumpInformation());
                }
            }

            m_logger.DebugFormat("Brace List count : {0}", doc.BraceList.Count);

            return doc;
        }

        /// <summary>
        /// Picks the key in priority order: a non-empty subscription key, then the criterion's
        /// non-empty Guid, then its first value. For example, with subscription "" and Guid null,
        /// it returns GetValues()[0].
        /// </summary>
        private string getReferenceKey(string subscriptionKey,Criterion crit)
        {
            if (subscriptionKey != "")
            {
                return subscriptionKey;
            }
            if (crit.Guid != null && crit.Guid != "")
            {
                return crit.Guid;
            }

            return crit.GetValues()[0];
        }

        private bool isInRequiredBrace(string fieldId)
        {
            return m_requiredFilter.Contains(fieldId);
        }

        /// <summary>
        /// Pairs parameter names for the field and view with the criterion's values by position.
        /// For example, names [a, b] with values [x, y, z] give a=x and b=y, and z is not used.
        /// </summary>
        private Parameter[] getParameterByCriterion(Criterion crit, string viewID)
        {
            List<string> paramNames = new List<string>();
            List<Parameter> parameters = new List<Parameter>();
            m_uiMeta.GetParameterNames(crit.FieldId, viewID, out paramNames);

            string[] values = crit.GetValues();
            int count = 0;

            foreach (string name in paramNames)
            {
                Parameter param = new Parameter();
                param.name = name;

                // Values are assigned to the parameter names in order; surplus names keep no value
                if (count < values.Length)
                {
                    param.Value = values[count];
                    count++;
                }

                parameters.Add(param);
            }

            return parameters.ToArray();
        }
    }
}
