// Two values kept together (TipsManager pairs a tip's weight with the tip).
public class Pair<T1, T2>
{
    public Pair(T1 elem1, T2 elem2)
    {
        Elem1 = elem1;
        Elem2 = elem2;
    }

    public T1 Elem1 { get; set; }
    public T2 Elem2 { get; set; }

    public override string ToString()
    {
        return string.Format("({0}, {1})", Elem1, Elem2);
    }
}
