/*
 * Keeps steps sorted by step ID and links neighbours in that order.
 */
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.JobEngine
{
    public class CALLEDORJobStepCollection : SortedDictionary<int, CALLEDORJobStep>
    {
        /// <summary>
        /// Links each step to the following one where its action is GotoNextStep.
        /// </summary>
        public void ConnectJobSteps()
        {
            IEnumerator<CALLEDORJobStep> curStep = Values.GetEnumerator();
            // This enumerator runs one element ahead, so each loop pass sees an adjacent pair. For
            // IDs 1, 3 and 7 it links 1 to 3 and 3 to 7, while step 7 keeps the delegates it
            // already has.
            IEnumerator<CALLEDORJobStep> next = Values.GetEnumerator();

            if (next.MoveNext() == false)
                return ;

            while (next.MoveNext() && curStep.MoveNext())
            {
                if (curStep.Current.OnSuccessAction == CALLEDORJobStepAction.GotoNextStep)
                    curStep.Current.OnSuccess = next.Current.Invoke;

                if (curStep.Current.OnFailureAction == CALLEDORJobStepAction.GotoNextStep)
                    curStep.Current.OnFailure = next.Current.Invoke;
            }
        }
    }

}
