/*
 * Empty ZenlaRia.IScript implementation whose virtual Main lets subclasses supply behaviour.
 */
namespace TeltaLia
{
    public class SystemScript : ZenlaRia.IScript
    {
        public void Initialize(object[] objectData)
        {
            
        }

        public virtual void Main()
        {
        }
    }
}
