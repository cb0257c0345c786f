/*
 * Id and name pair for a process: the name must not be blank, but the id is taken as given, with
 * no range check.
 */
namespace Pridanor.Agent.Core.Models
{
    public class SimpleProcessInfo
    {
        public int Id { get; private set; }
        public string Name { get; private set; }

        public SimpleProcessInfo(int id, string name)
        {
            name.ThrowOnNullOrWhiteSpace(() => name); // name is always required

            Id = id;
            Name = name;
        }
    }
}
