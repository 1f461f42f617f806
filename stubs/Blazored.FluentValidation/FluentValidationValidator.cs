// Stand-in for the Blazored.FluentValidation package (not served here): the FluentValidationValidator component
// that the dialogs put in their EditForm. It validates the form's model with the FluentValidation validator
// written for the model's type (found in the model's assembly) and feeds the messages to the EditContext.
using FluentValidation;
using FluentValidation.Internal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace Blazored.FluentValidation
{
    public class FluentValidationValidator : ComponentBase, IDisposable
    {
        private ValidationMessageStore _messages;
        private EditContext _subscribed;

        [CascadingParameter] private EditContext CurrentEditContext { get; set; }

        protected override void OnParametersSet()
        {
            if (CurrentEditContext == _subscribed) return;
            Unsubscribe();
            _subscribed = CurrentEditContext;
            _messages = new ValidationMessageStore(CurrentEditContext);
            CurrentEditContext.OnValidationRequested += OnValidationRequested;
            CurrentEditContext.OnFieldChanged += OnFieldChanged;
        }

        /// <summary>
        /// Validates the whole model and returns whether it is valid; the messages go to the EditContext.
        /// </summary>
        public bool Validate(Action<ValidationStrategy<object>> options = null)
        {
            var model = CurrentEditContext?.Model;
            if (model == null) return false;
            var validator = FindValidator(model.GetType());
            if (validator == null) return true;
            var context = options == null
                ? new ValidationContext<object>(model)
                : ValidationContext<object>.CreateWithOptions(model, options);
            var result = validator.Validate(context);
            _messages?.Clear();
            foreach (var error in result.Errors)
            {
                _messages?.Add(ToFieldIdentifier(model, error.PropertyName), error.ErrorMessage);
            }
            return result.IsValid;
        }

        private void OnValidationRequested(object sender, ValidationRequestedEventArgs e)
        {
            Validate();
            CurrentEditContext.NotifyValidationStateChanged();
        }

        private void OnFieldChanged(object sender, FieldChangedEventArgs e)
        {
            Validate();
            CurrentEditContext.NotifyValidationStateChanged();
        }

        private static readonly Dictionary<Type, IValidator> Validators = new();

        private static IValidator FindValidator(Type modelType)
        {
            lock (Validators)
            {
                if (!Validators.TryGetValue(modelType, out var validator))
                {
                    var wanted = typeof(IValidator<>).MakeGenericType(modelType);
                    var type = modelType.Assembly.GetTypes().FirstOrDefault(t => !t.IsAbstract && !t.IsGenericTypeDefinition && wanted.IsAssignableFrom(t));
                    validator = type == null ? null : (IValidator)Activator.CreateInstance(type);
                    Validators[modelType] = validator;
                }
                return validator;
            }
        }

        /// <summary>
        /// The field a property path such as "Pickup.Name" names: the last part, on the object the others lead to.
        /// </summary>
        private static FieldIdentifier ToFieldIdentifier(object model, string propertyPath)
        {
            var parts = propertyPath.Split('.');
            var owner = model;
            foreach (var part in parts[..^1])
            {
                owner = owner?.GetType().GetProperty(part)?.GetValue(owner);
            }
            return new FieldIdentifier(owner ?? model, parts[^1]);
        }

        private void Unsubscribe()
        {
            if (_subscribed == null) return;
            _subscribed.OnValidationRequested -= OnValidationRequested;
            _subscribed.OnFieldChanged -= OnFieldChanged;
        }

        public void Dispose() => Unsubscribe();
    }
}
