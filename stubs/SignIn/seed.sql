-- Seed for the sign-in stand-in's users (applied by run.sh once the portal has made the schema):
-- the stand-in's admin user holds a role "Administrators" with every right (-1 for all).
-- Other users start with no rights, as the portal does for first-time users.
INSERT INTO "SecurityUsers" ("UserName", "Email", "IsLocked", "TenantId", "UserExtId")
SELECT 'admin', 'admin@cytenix.test', false, 'fa0c98a7-5b0a-4e96-af6b-6180d741025f', 'a4c86361-4fa9-405e-9013-738ac47a6348'
WHERE NOT EXISTS (SELECT 1 FROM "SecurityUsers" WHERE "UserExtId" = 'a4c86361-4fa9-405e-9013-738ac47a6348');

INSERT INTO "SecurityRoles" ("Name", "NormalizedName", "RoleType")
SELECT 'Administrators', 'ADMINISTRATORS', 1
WHERE NOT EXISTS (SELECT 1 FROM "SecurityRoles" WHERE "Name" = 'Administrators');

INSERT INTO "SecurityRoleClaims" ("ClaimType", "ClaimValue", "RoleId")
SELECT c.t, '-1', r."Id"
FROM "SecurityRoles" r, (VALUES ('Modules'), ('Profiles'), ('Workflows'), ('OtherActions'), ('project_id'), ('account_id')) AS c(t)
WHERE r."Name" = 'Administrators'
  AND NOT EXISTS (SELECT 1 FROM "SecurityRoleClaims" x WHERE x."RoleId" = r."Id" AND x."ClaimType" = c.t);

INSERT INTO "SecurityUserRole" ("UserId", "RoleId")
SELECT u."Id", r."Id" FROM "SecurityUsers" u, "SecurityRoles" r
WHERE u."UserExtId" = 'a4c86361-4fa9-405e-9013-738ac47a6348' AND r."Name" = 'Administrators'
  AND NOT EXISTS (SELECT 1 FROM "SecurityUserRole" x WHERE x."UserId" = u."Id" AND x."RoleId" = r."Id");
