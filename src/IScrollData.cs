/*
 * Requires implementers to expose a readable and writable float RowSize.
 */
#nullable disable
public interface IScrollData
{
	float RowSize { get; set; }
}
