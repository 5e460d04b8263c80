// Only the type of EditorMainForm's m_LevelCollMap, which nothing reads: no collision data is parsed.
public class CKCL
{
}
