namespace WiresWeaponMaster.Example
{
    internal static class Program
    {
        /// <summary>
        /// Reads one command a line until quit or the end of input, and prints the state after each.
        /// </summary>
        private static void Main()
        {
            using (Host host = new Host())
            {
                System.Console.WriteLine(host.Describe());
                string line;
                while ((line = System.Console.ReadLine()) != null)
                {
                    if (line.Trim().Length == 0)
                    {
                        continue;
                    }

                    System.Console.WriteLine("> " + line.Trim());
                    System.Console.WriteLine(host.Run(line));
                    if (line.Trim() == "quit")
                    {
                        return;
                    }
                }
            }
        }
    }
}
