/// <summary>
/// A gem: colour 1 to 4 and grade (_rate, 0 = no gem); _noti marks it as new.
/// </summary>
public class Item
{
    public int _color;
    public int _rate;
    public bool _noti;

    public bool IsNull()
    {
        return _rate <= 0;
    }

    public void CopyData(Item item)
    {
        _color = item._color;
        _rate = item._rate;
        _noti = item._noti;
    }

    public bool ContainData(Item item)
    {
        return !IsNull() && _color == item._color && _rate == item._rate;
    }
}
