/*
 * A message text with the collaborator, recipient user and sender user ids.
 */
namespace WebTicketing.API.Models
{
    public class SendMessageModel
    {
        public string CollaboratorId { get; set; }
        public string UserId { get; set; }
        public string Message { get; set; }
        public string SenderUserId { get; set; }
    }
}
