namespace GameCore {
public class EditorRememberSelection {
}
}//end namespace
