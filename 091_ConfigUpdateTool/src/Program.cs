/*
 * Reads the -f, -x, -v, -xa, -va and -a switches, applies a replace, an append or both to the XML
 * file, and saves it. Main returns 0 on success and -500 on any failure, whether the arguments are
 * malformed or the update itself fails.
 */
using System;

namespace ConfigUpdateTool
{
    class Program
    {
        const int nReturnErrorMinus500 = -500;
        const int nReturnSuccess0 = 0;

        static string Help()
        {
            return "ConfigUpdateTool.exe -f fileName -x xpath -v value -a addedElement";
        }

        //return 0 means successful. Other than 0 means failed.
        //return -500, commom internal error
        static int Main(string[] args)
        {
            try
            {
                InputParams inputParams = InputParams.Parse(args);

                try
                {
                    //Paser and validate input
                    ConfigUpdator configUpdator = new ConfigUpdator();
                    configUpdator.ConfigFile = inputParams.ParamNV["-f"];
                    if (inputParams.Contains("-v")) //if it (-v) is found, replace the value and find entry to insert if it matches
                    {
                        // When -v is given, -x must be present too. If its XPath matches nothing,
                        // -xa and -va name a fallback parent and fragment to append. A missing key
                        // throws KeyNotFoundException, which ends in the -500 return.
                        if (!configUpdator.FindAndReplace(inputParams.ParamNV["-x"], inputParams.ParamNV["-v"]))
                        {
                            configUpdator.AddElement(inputParams.ParamNV["-xa"], inputParams.ParamNV["-va"]);   
                        }
                    }

                    //insert an entry to designated xpath
                    if (inputParams.Contains("-a"))
                    {
                        configUpdator.AddElement(inputParams.ParamNV["-x"], inputParams.ParamNV["-a"]);   
                    }

                    // Writes only if a replace or an append changed the document, so a run with no
                    // matches leaves the file untouched.
                    configUpdator.Save();
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error: {0}", e.Message);
                    throw e;
                }
            }
            catch (ConfigUpdateToolException e) 
            {
                Console.WriteLine("Invalid parameter: {0}", e.Message);
                return nReturnErrorMinus500;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: {0}", e.Message);
                return nReturnErrorMinus500;
            }

            return nReturnSuccess0;
        }
    }
}
