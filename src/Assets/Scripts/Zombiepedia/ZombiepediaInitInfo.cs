/// <summary>
/// What one page of the Zombiepedia shows: its number, its kind and its unit.
/// </summary>
public class ZombiepediaInitInfo
{
	/// <summary>
	/// 0 is the first page, 1..N the units and N+1 the last page. The pages around the spread can
	/// be negative or past N+1; those are shaded.
	/// </summary>
	public int PageNumber { get; set; }

	public ZombiepediaPageContent.ContentType ContentType { get; set; }

	public CreatureTemplate.CreatureType UnitType { get; set; }

	// side of the book the page is drawn on
	public ZombiepediaMenu.PageSideType PageSide { get; set; }

	// page made for the editor's preview: no data of the game behind it
	public bool DebugFlag { get; set; }
}
