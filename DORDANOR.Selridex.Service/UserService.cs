/*
 * Manages user records and prepares their photo and credential fields before saving. When
 * PhotoExtension holds "fileName;type" instead of a value ending in "base64", Insert and Update
 * resolve the file name under the configured upload folder. They load the file into
 * ThumbnailPhoto, which also deletes it, and rewrite PhotoExtension as "data:type;base64". Local
 * users get a new GUID security key, and their password is encrypted with it through
 * StringUtility. Windows users have both credential fields cleared. ValidateCredentials reverses
 * that encryption to check a password.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Repository.Enum;
using DORDANOR.Selridex.Repository.Repositories;
using DORDANOR.Selridex.Repository.Utilities;
using DORDANOR.Selridex.Service.Utilities;
using Repository.Pattern.Repositories;
using Service.Pattern;

namespace DORDANOR.Selridex.Service
{
    public class UserService : Service<User>, IUserService
    {
        private readonly IRepositoryAsync<User> _repository;

        public UserService(IRepositoryAsync<User> repository) : base(repository)
        {
            _repository = repository;
        }

        public override void Insert(User entity)
        {
            // PhotoExtension must contain at least one ';', or reading index 1 throws
            // IndexOutOfRangeException. A value such as "data:image/png;base64" already holds an
            // encoded photo and is left as it is.
            if (!string.IsNullOrEmpty(entity.PhotoExtension) && entity.PhotoExtension.Split(';')[1] != "base64")
            {
                var uploadPath = GetUploadPath();
                // For "avatar.png;image/png", this resolves UploadPath\avatar.png, and
                // PhotoExtension becomes "data:image/png;base64".
                var path = Path.Combine(uploadPath, entity.PhotoExtension.Split(';')[0]);

                // The containment check keeps a name like "..\x" from reading outside the upload
                // folder. When the check fails or the file is missing, both photo fields are
                // cleared.
                if (IsInsideFolder(uploadPath, path) && File.Exists(path))
                {
                    entity.ThumbnailPhoto = new ConvertFileToBinary().FileToByte(path);
                    entity.PhotoExtension = "data:" + entity.PhotoExtension.Split(';')[1] + ";base64";
                }
                else
                {
                    entity.ThumbnailPhoto = null;
                    entity.PhotoExtension = null;
                }                
            }

            // ProviderKey must not be null. Providers other than WINDOWS and LOCAL keep
            // PasswordHash and SecurityKey exactly as supplied.
            if (entity.ProviderKey.ToUpper().Equals("WINDOWS"))
            {
                entity.PasswordHash = null;
                entity.SecurityKey = null;
            }
            else if (entity.ProviderKey.ToUpper().Equals("LOCAL"))
            {
                // A new random key per user means the same password gives different stored values
                // for different users. The key is kept on the entity, because Decrypt needs it.
                var securityKey = Guid.NewGuid().ToString();                
                entity.PasswordHash = StringUtility.Encrypt(entity.PasswordHash, securityKey);
                entity.SecurityKey = securityKey;
            }

            base.Insert(entity);
        }

        public override void Update(User entity)
        {
            if (!string.IsNullOrEmpty(entity.PhotoExtension) && entity.PhotoExtension.Split(';')[1] != "base64")
            {
                var uploadPath = GetUploadPath();
                var path = Path.Combine(uploadPath, entity.PhotoExtension.Split(';')[0]);

                if (IsInsideFolder(uploadPath, path) && File.Exists(path))
                {
                    entity.ThumbnailPhoto = new ConvertFileToBinary().FileToByte(path);
                    entity.PhotoExtension = "data:" + entity.PhotoExtension.Split(';')[1] + ";base64";
                }
                else
                {
                    entity.ThumbnailPhoto = null;
                    entity.PhotoExtension = null;
                }
            }

            // Encryption only happens when no key is stored yet. When SecurityKey is already set,
            // PasswordHash is saved exactly as supplied, so it must already be in encrypted form.
            if (string.IsNullOrEmpty(entity.SecurityKey))
            {
                if (entity.ProviderKey.ToUpper().Equals("WINDOWS"))
                {
                    entity.PasswordHash = null;
                    entity.SecurityKey = null;
                }
                else if (entity.ProviderKey.ToUpper().Equals("LOCAL"))
                {
                    var securityKey = Guid.NewGuid().ToString();
                    entity.PasswordHash = StringUtility.Encrypt(entity.PasswordHash, securityKey);
                    entity.SecurityKey = securityKey;
                }                
            }

            // Role must not be null, or Any throws. When roles are present,
            // UserRepository.UpdateUserRole persists the user. Otherwise Role is set to null
            // before the plain base update.
            if (entity.Role.Any())
                UserRepository.UpdateUserRole(_repository, entity);
            else
            {
                entity.Role = null;
                base.Update(entity);
            }
        }

        public void RemoveUserInGroupAdministrator(User user)
        {
            UserRepository.RemoveUserInGroup(_repository, user);
        }

        public bool ValidateCredentials(string userName, string password)
        {
            var user = FindByName(userName);

            // The stored hash is decrypted with the user's own key and compared ordinally, so the
            // password is case-sensitive. An unknown user name returns false.
            return user != null && password.Equals(StringUtility.Decrypt(user.PasswordHash, user.SecurityKey));
        }

        public string GetDomainName()
        {
            // The enum value is parsed from its name, so "DomainName" must stay a member of
            // AppConfigs.
            return AppConfigRepository.FindByName(_repository.GetRepository<AppConfig>(),
                ExtendEnum.ParseEnum<AppConfigs>("DomainName"));
        }

        public User FindByName(string userName)
        {
            return UserRepository.FindByName(_repository, userName);
        }

        public string GetUploadPath()
        {
            return AppConfigRepository.FindByName(_repository.GetRepository<AppConfig>(),
                ExtendEnum.ParseEnum<AppConfigs>("UploadPath"));
        }

        public void UpdateGroupUserRole(User entity)
        {
            UserRepository.UpdateUserRoleInGroup(_repository, entity);
        }

        public bool IsExist(User user)
        {
            return UserRepository.IsExist(_repository, user);
        }

        private static bool IsInsideFolder(string baseFolder, string path)
        {
            var root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;

            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }
}
