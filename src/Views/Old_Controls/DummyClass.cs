/*
 * Declares an empty internal class that holds no fields or methods.
 */
using Microsoft.Office.Interop.Word;

namespace WritingHelper.Views.Old_Controls
{
    class DummyClass
    {
        
    }
}
