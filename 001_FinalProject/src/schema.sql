CREATE TABLE IF NOT EXISTS "Users" ("email" text PRIMARY KEY, "password" text);
CREATE TABLE IF NOT EXISTS "Admins" ("Email" text PRIMARY KEY, "Password" text);
CREATE TABLE IF NOT EXISTS "Products" ("Id" serial PRIMARY KEY, "title" text, "description" text, "price" text, "link" text, "Category" text);
