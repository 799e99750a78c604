/*
 * Builds a worker for a search engine, setting its interval and calling SetCommand for each
 * ';'-separated piece, empty pieces included.
 */
using System;
using System.Timers;

namespace Velnefen.Search.AmazonMWS
{
    public class AmazonWorker : Worker
    {
        public AmazonWorker(ISearch engine, string command = "", int interval = 1000)
            : base(engine)
        {
            Interval = interval;
            string[] cmds = command.Split(new char[] { ';' });
            foreach (string cmd in cmds)
            {
                SetCommand(cmd);
            }
            
        }
    }
}
