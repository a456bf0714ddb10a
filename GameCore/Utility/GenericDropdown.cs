/*
 * A selection callback that receives an item, and items that carry an Action.
 */
using System;

namespace GameCore {
public class GenericDropdown {

	public Action<GenericDropdownItem> onSelectedItem;
}

public class GenericDropdownItem {
	public Action action;
}
}//end namespace
