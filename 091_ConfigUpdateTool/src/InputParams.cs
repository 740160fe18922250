using System;
using System.Collections.Generic;

namespace ConfigUpdateTool
{
    //Parse the input parameters to Name-Value pair
    //e.g. ConfigUpdateTool -f file1 -x xpath 
    // -f --> file1 (include -f matching to avoid incomplete match as file1 is part of file1a)
    public class InputParams
    {
        private Dictionary<String, String> nv_ = new Dictionary<string, string>();  //NV pair

        //ignore regex
        private void ParseByRegex()
        {
        }

        public static InputParams Parse(string[] args)
        {
            InputParams inputParams = new InputParams();
            inputParams.ParseParams(args);

            return inputParams;
        }

        public Dictionary<String, String> ParamNV
        {
            get
            {
                return nv_;
            }
        }

        //Test whether the input contains the given parameter
        public bool Contains(string param)
        {
            return nv_.ContainsKey(param);
        }

        //default parser
        private void ParseParams(string[] args) 
        {
            String tmpKey = String.Empty;
            foreach (String s in args)
            {
                if (s.StartsWith("-"))
                {
                    // A later flag with the same name overwrites the earlier one, so "-x a -x b"
                    // keeps only "b".
                    tmpKey = s;     //if it starts with "-", treat it as key
                    // Stored empty at once so a flag given without a value still passes Contains.
                    nv_[tmpKey] = String.Empty;
                }
                else
                {
                    //if no previous key, means incorrect format
                    if (tmpKey == String.Empty)
                    {
                        // A leading bare word, such as "file1 -f", fails here because no key is
                        // pending.
                        throw new ConfigUpdateToolException(string.Format("Incorrect format. Parameter value: {0}", s));
                    }

                    //assign the value to the nv
                    nv_[tmpKey] = s;
                    // Reset after one value so a second bare word, as in "-f a b", raises the
                    // format error instead of replacing the value.
                    tmpKey = String.Empty;
                }
            }    
        }
    }
}
