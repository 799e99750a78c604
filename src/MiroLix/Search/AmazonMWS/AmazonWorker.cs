/*
 * Configures a search worker: sets Interval, then hands each semicolon-separated command, even an
 * empty one, to SetCommand.
 */
using System;

namespace MiroLix.Search.AmazonMWS
{
    public class AmazonWorker : Worker
    {
        public AmazonWorker(ISearch engine, string command = "", int interval = 1000) : base(engine)
        {
            Interval = interval;
            foreach (var cmd in command.Split(';'))
            {
                SetCommand(cmd);
            }
        }
    }

}
