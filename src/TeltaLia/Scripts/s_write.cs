/// <summary>
/// Prints a fixed greeting to the console when its Main override runs.
/// </summary>
public class s_write : TeltaLia.SystemScript
{
    public override void Main()
    {
        System.Console.WriteLine("s_write: hello from the Scripts folder");
    }
}
