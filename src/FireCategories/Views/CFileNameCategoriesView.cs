/*
 * Reuses the file name view as it is and only overrides isCreatable to return true.
 */
using telrara.Info;
using telrara.Objects;
using telrara.Views;

namespace categories.Views
{
    class CFileNameCategoriesView : CFileNameView
    {
        public override bool isCreatable()
        {
            return true;
        }
    }
}
