/*
 * Replays a script file line by line as syslog messages. Each line is wrapped with the task's
 * facility and severity and sent through a new Client to the configured server. The loop pauses 30
 * ms between lines and checks the stop callback after each one.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LogForwarder.Config;
using LogForwarder.DataProvider;
using LogForwarder.Utilities;
using LogForwarder.Network;

namespace LogForwarder.Task
{
    class TestTaskItem : TaskItem
    {
        public TestTaskItem(LogForwarder.Config.EventInfoItem info, LogForwarder.Config.EventSettingItem setting) : base(info, setting) { }

        public override bool Do(TaskItem.WorkerFunc stopFunc)
        {
            Status = TaskStatus.Running;

            Int32 sz = 0;

            string rd_str;

            System.IO.StreamReader file = new System.IO.StreamReader(Script_file);
            while ((rd_str = file.ReadLine()) != null)
            {   
                Debug.WriteLine("sending log from [" + LogServInfo.StrBindIp + "] to [" + 
                                LogServInfo.StrDestIp + "], port = " + LogServInfo.Port + 
                                ", severity = " + Severity +
                                ", facility = " + Facility);

                IPAddress local_ip = IPAddress.Parse(LogServInfo.StrBindIp);

                Client clt = new Client(LogServInfo);
                
                try
                {
                    // Send failures are caught and written to debug output, so one bad line does
                    // not end the loop.
                    syslogResultMsg rec = clt.Send(new Message(Facility, Severity, rd_str), 1);
                }
                catch(Exception ex)
                {
                    Debug.WriteLine("[ERR]: " + ex.ToString());
                }
                finally
                {
                }

                Thread.Sleep(30);

                sz++;

                // A null stopFunc means every line is sent until the end of the script.
                if(stopFunc != null)
                {
                    if(stopFunc())
                    {
					    Debug.WriteLine("   Job Stopping");
						Status = TaskStatus.Stopped;
                        break;
                    }
                }
            }
            
            file.Close();

            // Returns true whether the loop reached the end or stopped early; Status becomes
            // Stopped only when stopFunc asks for a stop.
            return true;
        }
    }
}
