/// <summary>
/// Holds two byte values, now_module_max and now_module_min, both starting at zero.
/// </summary>
public class MAX_MIN_CELL
{
    public byte now_module_max;
    public byte now_module_min;

    public MAX_MIN_CELL()
    {
        now_module_max = 0;
        now_module_min = 0;
    }
}
