/// <summary>
/// Mutable integer rectangle holding position, width and height.
/// </summary>
struct Rectangle
{
	public int x;

    public int y;

	public int width;

    public int height;

    public Rectangle(int x, int y, int width, int height)
	{
        this.x = x;
        this.y = y;
		this.width = width;
		this.height = height;
	}
}
