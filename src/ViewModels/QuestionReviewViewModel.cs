/*
 * A view model with no state or members beyond an empty constructor and its base class.
 */
using GalaSoft.MvvmLight;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using WritingHelper.Models;

namespace WritingHelper.ViewModels
{
    public class QuestionReviewViewModel : ViewModelBase
    {
        public QuestionReviewViewModel()
        {
        }
    }
}
